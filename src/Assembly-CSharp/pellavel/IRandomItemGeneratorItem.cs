/*
 * Makes every implementing item expose a read-only float probability.
 */
namespace pellavel { 

    public interface IRandomItemGeneratorItem {
        float probability { get; }
    }
}
