/*
 * A shared behavior tree variable holding a SceneTargetWrapper, made implicitly from one.
 */
using BehaviorDesigner.Runtime;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedSceneTarget : SharedVariable<SceneTargetWrapper>
    {
        public static implicit operator SharedSceneTarget(SceneTargetWrapper value) { return new SharedSceneTarget { mValue = value }; }
    }
}
