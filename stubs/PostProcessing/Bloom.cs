// Stand-in for Post Processing v2's Bloom (UnityEngine.Rendering.PostProcessing): the bloom effect's settings.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class Bloom : PostProcessEffectSettings
	{
	}
}
