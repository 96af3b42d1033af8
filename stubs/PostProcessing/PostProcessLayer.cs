// Stand-in for Post Processing v2's PostProcessLayer (UnityEngine.Rendering.PostProcessing): the camera's effect layer; draws nothing.
namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessLayer : MonoBehaviour
	{
	}
}
