/*
 * Adds folder deletion to typed reading and writing, plus sub-providers scoped to a path, with an
 * optional function that rewrites paths.
 */
using System;

namespace rpg.game {
    public interface IDataProviderExt : IDataProvider, IDataReader, IDataWriter {
        void DeleteFolder(string path);
        IDataProviderExt GetSubprovider(string path, Func<string, string> pathModifier = null);
    }
}
