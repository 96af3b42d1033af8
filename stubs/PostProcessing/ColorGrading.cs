// Stand-in for Post Processing v2's ColorGrading (UnityEngine.Rendering.PostProcessing): the colour grading effect's settings.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class ColorGrading : PostProcessEffectSettings
	{
	}
}
