/*
 * A single interface for a store that can both read and write data.
 */
namespace rpg.game {
    public interface IDataProvider : IDataReader, IDataWriter {
    }
}
