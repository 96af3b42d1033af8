/*
 * Copies inspector-set entries from a GameItemLocationParams component onto a LocationObjectParams
 * instance. Each entry's type becomes a key through its StringEnum attribute. Hidden and
 * LocationComplete always store true, while every other type stores its text value only when that
 * value is non-empty. A missing source, target, component or array makes the call do nothing.
 */
using StringEnumAttribute = pellavel.StringEnumAttribute;
using System;
using pellavel;
using UnityEngine;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class GameItemLocationParams : MonoBehaviour {
		[SerializeField] Param[]				_Params;

		[Serializable]
		public enum ParamType {
			[StringEnum("drop")]
			Drop								= 0,
			[StringEnum("dropContainer")]
			DropContainer						= 1,
			[StringEnum("location")]
			Location							= 2,
			[StringEnum("enter")]
			Enter								= 3,
			[StringEnum("hidden")]
			Hidden								= 4,
			/// <summary>
			/// ItemDrop carries the same key string as Drop, so both entries write the same key.
			/// </summary>
			[StringEnum("drop")]
			ItemDrop							= 5,
			[StringEnum("locationComplete")]
			LocationComplete					= 6
		};

		[Serializable]
		class Param {
			public ParamType _Type;
			public string _Value;
		}

		//--------------------------------------------------------
		public static void ApplyGameInstanceParams(GameObject source, rpg.location.LocationObjectParams lop) {
			if (!source || !lop) {
				return;
			}
			GameItemLocationParams p			= source.GetComponent<GameItemLocationParams>();
			if (!p || p._Params == null) {
				return;
			}
			foreach (Param prm in p._Params) {
				// Entries whose key comes back null or empty are skipped.
				string key						= prm._Type.GetStringValue();
				if (!string.IsNullOrEmpty(key)) {
					switch (prm._Type) {
					case ParamType.Hidden: {
						lop.Set(key, true);
						break;
					}case ParamType.LocationComplete: {
						lop.Set(key, true);
						break;
					}default: {
						if (!string.IsNullOrEmpty(prm._Value)) {
							lop.Set(key, prm._Value);
						}
						break;
					}}
				}
			}
		}
	}
}
