// Stand-in for Post Processing v2's PostProcessVolume (UnityEngine.Rendering.PostProcessing): a volume holding a profile.
namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessVolume : MonoBehaviour
	{
		PostProcessProfile m_profile;

		public PostProcessProfile profile
		{
			get
			{
				if (m_profile == null)
					m_profile = ScriptableObject.CreateInstance<PostProcessProfile>();
				return m_profile;
			}
		}
	}
}
