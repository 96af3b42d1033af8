/*
 * Reports its GameVersion, decides for a given GameVersion whether to run, and patches save
 * Params.
 */
namespace rpg.patch {
    internal interface IPatch {
        GameVersion gameVersion { get; }
        bool NeedPatch(GameVersion gv);
        bool PatchSave(Params param);
    }
}
