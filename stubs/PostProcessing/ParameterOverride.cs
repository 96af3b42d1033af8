// Stand-in for Post Processing v2's ParameterOverride<T> and BoolParameter (UnityEngine.Rendering.PostProcessing): a setting's value.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
	[Serializable]
	public class ParameterOverride<T>
	{
		public T value;
	}

	[Serializable]
	public sealed class BoolParameter : ParameterOverride<bool>
	{
	}
}
