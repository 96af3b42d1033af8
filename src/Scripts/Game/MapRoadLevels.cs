/*
 * Builds the scene names a hero of a given level can be sent to in one chapter, from inspector-set
 * groups that each unlock at a minimum hero level.
 */
using System.Collections.Generic;
using UnityEngine;
using pellavel;

namespace rpg
{
    public class MapRoadLevels : MonoBehaviour
    {
        [System.Serializable]
        public class Levels
        {
            public string[] _Levels;
            public int _HeroLevel;
        }

        [SerializeField]
        Levels[] _Levels;
        //-----------------------------------------------------------------------

        public List<string> GetLevelsForHero(int heroLevel, Chapter chapter)
        {
            List<string> levels = new List<string>();
            List<string> allScenes = pellavel.unity.SceneHelper.GetAllScenes();

            foreach(Levels l in _Levels)
            {
                if (l._HeroLevel <= heroLevel && l._Levels != null)
                {
                    l._Levels.ForEach(s =>
                    {
                        // A return inside the lambda skips only this name. Names missing from the
                        // scene list are logged, and repeats keep their first position.
                        if (allScenes.Contains(s) == false)
                        {
                            LOG.Error("MapRoadLevels: invalid scene '" + s + "'");
                            return;
                        }

                        if (levels.Contains(s) == true)
                            return;

                        int chapterIndex        = game.Game.GetChapterIndex(s);
                        
                        // Keeps a scene only if its chapter index plus one equals the chapter's
                        // integer value, e.g. index 0 for a chapter whose value is 1.
                        if (chapterIndex + 1 != ((int)chapter))
                            return;

                        levels.Add(s);
                    });
                }
            }

            return levels;
        }
    }
}
