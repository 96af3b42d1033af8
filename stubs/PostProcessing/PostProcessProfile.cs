// Stand-in for Post Processing v2's PostProcessProfile (UnityEngine.Rendering.PostProcessing): the list of effect settings.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public bool HasSettings<T>() where T : PostProcessEffectSettings
		{
			return GetSetting<T>() != null;
		}

		public T GetSetting<T>() where T : PostProcessEffectSettings
		{
			foreach (var s in settings)
				if (s is T)
					return (T)s;
			return null;
		}
	}
}
