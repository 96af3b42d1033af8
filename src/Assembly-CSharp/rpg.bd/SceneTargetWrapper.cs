/*
 * Holds a scene target for sharing; alive is false when there is no target or it has died.
 */
using rpg.gameobject;

namespace rpg.bd
{
    public class SceneTargetWrapper
    {
        public SceneTarget target { get; private set; }
        public bool alive { get { return target != null && target.alive; } }

        public SceneTargetWrapper(SceneTarget target)
        {
            this.target = target;
        }
    }
}
