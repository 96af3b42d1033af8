/*
 * Upgrades an older save to the current format by running a fixed list of patches over it.
 * PatchSave walks the list once and asks each patch whether the running version needs it. A patch
 * that reports a change advances that version to its own version and fires onPatchApplied, so
 * later patches test against the advanced version. Params bundles the version, the data providers
 * each patch reads and writes, and that callback.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace rpg.patch
{
    public class Params
    {
        public GameVersion gameVersion;
        public game.IDataProvider saveProvider;
        public game.IDataProvider locationStateProvider;
        public game.IDataReader questProvider;
        public game.IDataProvider questStateProvider;

        public Action<GameVersion> onPatchApplied;
    }

    public static class SavePatcher
    {
        /// <summary>
        /// Order matters: entries run in this sequence, from the lowest version to the highest.
        /// </summary>
        static readonly IPatch[] m_patches = new IPatch[] {
            new Patch_0_9_11(),
            new Patch_0_9_12(),
            new Patch_0_9_14(),
            new Patch_0_9_18(),
            new Patch_0_9_31(),
            new Patch_0_9_80(),
            new Patch_0_9_83(),
            new Patch_0_9_84(),
            new Patch_0_9_85(),
            new Patch_0_9_86(),
            new Patch_0_9_90(),
            new Patch_0_9_95(),
            new Patch_1_0_8(),
            new Patch_1_0_11(),
            new Patch_1_0_15(),
        };

        public static bool IsPatchNeeded(GameVersion gameVersion)
        {
            if (gameVersion == null)
                return false;

            foreach (var patch in m_patches)
            {
                if (patch.NeedPatch(gameVersion))
                    return true;
            }

            return false;
        }

        public static void PatchSave(Params param)
        {
            var gv = param.gameVersion;
            foreach (var p in m_patches)
            {
                if (p.NeedPatch(gv))
                {
                    // A patch that returns false leaves gv unchanged, so the callback does not
                    // fire and later patches still see the older version.
                    var patched = p.PatchSave(param);
                    if (patched) {
                        gv = p.gameVersion;
                        param.onPatchApplied(gv);
                    }
                }
            }
        }
    }
}
