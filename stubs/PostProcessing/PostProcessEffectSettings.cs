// Stand-in for Post Processing v2's PostProcessEffectSettings (UnityEngine.Rendering.PostProcessing): an effect's settings, with its on/off switch.
namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessEffectSettings : ScriptableObject
	{
		public BoolParameter enabled = new BoolParameter();
	}
}
