/*
 * A named value of one chosen type that can be edited in the inspector. It keeps one field per
 * type, and _Type chooses which field is live.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pellavel.unity
{
	[Serializable]
	public class UnityParameter
	{
		public enum Type
		{
			Bool,
			Int,
			Float,
			String,
			GameObject,
			GameObjectList
		}

		[SerializeField] private string _Name = null;
		/// <summary>
		/// The typed getters return their own field whatever _Type says, so a Float parameter still
		/// reports the stored _Int through intValue.
		/// </summary>
		[SerializeField] private Type _Type = Type.Bool;
		[SerializeField] private bool _Bool = false;
		[SerializeField] private int _Int = 0;
		[SerializeField] private float _Float = 0;
		[SerializeField] private string _String = null;
		[SerializeField] private GameObject _GameObject = null;
		[SerializeField] private List<GameObject> _GameObjects = null;

		public string name
		{
			get { return _Name; }
		}

		public Type paramType
		{
			get { return _Type; }
		}

		public bool boolValue
		{
			get { return _Bool; }
		}

		public int intValue
		{
			get { return _Int; }
		}

		public float floatValue
		{
			get { return _Float; }
		}

		public string stringValue
		{
			get { return _String; }
		}


		/// <summary>
		/// Boxes the field that _Type selects. GameObject and list values can only be read here,
		/// and an enum value outside these cases gives null.
		/// </summary>
		public object value
		{
			get
			{
				switch (_Type)
				{
					case Type.Bool:
						return _Bool;
					case Type.Int:
						return _Int;
					case Type.Float:
						return _Float;
					case Type.String:
						return _String;
					case Type.GameObject:
						return _GameObject;
					case Type.GameObjectList:
						return _GameObjects;
					default:
						return null;
				}
			}
		}
	}
}
