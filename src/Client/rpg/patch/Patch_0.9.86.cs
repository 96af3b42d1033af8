/*
 * For saves older than 0.9.86, deletes the stored location state of level_c2_random_dungeon01.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rpg.questsystem;
using rpg.game;

namespace rpg.patch
{
    internal class Patch_0_9_86 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("0.9.86");
        public GameVersion gameVersion { get { return lowerThan; } }

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            // Reports a patch only when the state existed and was deleted, so saves without it
            // keep their version.
            if (!param.locationStateProvider.Exist("level_c2_random_dungeon01"))
                return false;
            
            param.locationStateProvider.Delete("level_c2_random_dungeon01");
            return true;
        }
    }
}
