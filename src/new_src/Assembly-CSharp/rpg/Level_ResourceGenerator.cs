/*
 * Level variant that exposes its torch objects and a generator placement transform; Init adds
 * nothing to the base Level setup.
 */
using UnityEngine;
using rpg.gameobject;

namespace rpg
{
	[ExecuteInEditMode]
	public class Level_ResourceGenerator : Level
	{
		[SerializeField] HIO_Torch[] _Tourches = null;
		[SerializeField] Transform _GeneratorPlace = null;
		public HIO_Torch[] torches { get { return pellavel.utils.Array.GetNonNull(_Tourches); } }
		public Transform generatorPlace { get { return _GeneratorPlace; } }

		public override void Init()
		{
			base.Init();
		}
	}
}
