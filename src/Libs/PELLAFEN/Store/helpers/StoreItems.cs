/*
 * Holds the store's goods and packs, both empty arrays until Set replaces them together.
 */
namespace pellavel.store.helpers {

  public class StoreItems: IStoreItems {

    public IGood[] goods { get; private set; } = new IGood[0];

    public IPack[] packs { get; private set; } = new IPack[0];

    public void Set( IGood[] goods, IPack[] packs ) {
      this.goods = goods;
      this.packs = packs;
    }
  }
}
