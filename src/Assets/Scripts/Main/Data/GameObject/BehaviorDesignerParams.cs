/*
 * Holds name/value pairs set in the inspector and writes them into a Behavior Designer
 * BehaviorTree's variables. Each Param has a field for every supported kind of value, and its
 * value property returns only the field chosen by its Type. SetParameters skips null entries,
 * empty names and names the tree has no variable for, so one list can carry entries that a given
 * tree lacks.
 */
using System.Collections.Generic;
using rpg.gameobject;
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace rpg
{
	public class BehaviorDesignerParams : MonoBehaviour
	{
		[SerializeField] private Param[] _Params;

		public Param[] parameters { get { return _Params; } }

		public void SetParameters(BehaviorTree behavior)
		{
			SetParameters(behavior, _Params);
		}

		public static void SetParameters(BehaviorTree behavior, Param[] param)
		{
			if (behavior == null || param == null) return;

			foreach (Param p in param)
			{
				if (p == null) continue;
				if (!string.IsNullOrEmpty(p.name) && behavior.GetVariable(p.name) != null)
					behavior.SetVariableValue(p.name, p.value);
			}
		}

		[System.Serializable]
		public class Param
		{
			public enum Type
			{
				/// <summary>
				/// Unity stores enum fields as their numbers, so the numbers, not the order of the
				/// members, decide which Type saved data maps to. Renumbering a member would remap
				/// existing entries.
				/// </summary>
				Bool = 0,
				Int = 1,
				Float = 2,
				String = 3,
				StringList = 8,
				GameObject = 4,
				GameObjectList = 5,
				Transform = 6,
				GameItemObject = 7
			}

			[SerializeField] private string _Name;
			[SerializeField] private Type _Type;
			[SerializeField] private bool _Bool;
			[SerializeField] private int _Int;
			[SerializeField] private float _Float;
			[SerializeField] private string _String;
			[SerializeField] private List<string> _StringList;
			[SerializeField] private GameObject _GameObject;
			[SerializeField] private List<GameObject> _GameObjects;
			[SerializeField] private Transform _Transform;
			[SerializeField] private GameItemObject _GameItemObject;

			public string name { get { return _Name; } }

			public object value
			{
				get
				{
					switch (_Type)
					{
					case Type.Bool: return _Bool;
					case Type.Int: return _Int;
					case Type.Float: return _Float;
					case Type.String: return _String;
					case Type.StringList: return _StringList;
					case Type.GameObject: return _GameObject;
					case Type.GameObjectList: return _GameObjects;
					case Type.Transform: return _Transform;
					case Type.GameItemObject: return _GameItemObject;
					}
					// Reached only when _Type holds a number that no member above matches.
					return null;
				}
			}
		}
	}
}
