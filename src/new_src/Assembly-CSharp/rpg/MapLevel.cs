/*
 * Map node for one level. On Awake it takes its ID, scene UID and localized name, and it starts
 * hidden until the map calls SetOpen. Init stores a load callback that LoadLevel later calls with
 * the current levelID. SetNotSelectable stops the button from taking pointer and navigation input.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using rpg.game;

namespace rpg
{
	[RequireComponent(typeof(SceneUID))]
	public class MapLevel : MonoBehaviour
	{
		[SerializeField] string _LevelID = null;
		[SerializeField] Text _LevelName = null;
		[SerializeField] bool _CompleteToPassOn = false;
		[SerializeField] MapRoadPoint _CompletedLevelExitRoadPoint = null;
		[SerializeField] GameObject _NotAvailableObject = null;
		[SerializeField] GameObject _ShowObjects = null;
		[SerializeField] GameObject _HideObjects = null;
		[SerializeField] Texture2D _Hole = null;
		[SerializeField] Button _Button= null;
		[SerializeField] bool _NotSelectable = false;
		[SerializeField] GameObject _OpenEffect = null;
		[SerializeField] GameObject _TargetEffect = null;

		System.Action<string> m_loadLevel;

		public string levelID { get; private set; }
		public bool completeToPassOn { get { return _CompleteToPassOn; } }
		public MapRoadPoint exitLevelRoadPoint { get { return _CompletedLevelExitRoadPoint; } }
		public GameObject notAvailableObject { get { return _NotAvailableObject; } }
		public MapRoad road { get; set; }
		public Texture2D hole { get { return _Hole; } }
		public GameObject mapObject { get { return _Button ? _Button.gameObject : null; } }
		public Selectable selectable { get { return _Button; } }
		public bool notSelectable { get; private set; }

		public string uid { get; private set; }

		void Awake()
		{
			levelID = _LevelID;
			if(_NotSelectable)
			{
				SetNotSelectable();
			}

			// The button and _ShowObjects start off and _HideObjects starts on until SetOpen.
			Show(false);
			uid = GetComponent<SceneUID>().sceneUID;

			if(_LevelName)
			{
				_LevelName.text = Localization.GetSubstitution(levelID);
			}
		}

		/// <summary>
		/// A non-interactable node still stores the callback, so LoadLevel works if called
		/// directly.
		/// </summary>
		public void Init(System.Action<string> loadLevel, bool interactable)
		{
			m_loadLevel = loadLevel;
			if(!interactable)
			{
				SetNotSelectable();
			}
			if(_NotAvailableObject)
			{
				_NotAvailableObject.SetActive(false);
			}
		}
		/// <summary>
		/// For a node with no real level, one generated ID serves as both uid and levelID.
		/// </summary>
		public void InitDummy()
		{
			SetNotSelectable();
			uid = UniqueIDGenerator.GenerateFullID();
			levelID = uid;
		}
		public void SetOpen()
		{
			Show(true);
		}
		public void Select()
		{
			if(_Button)
			{
				_Button.Select();
			}
		}
		/// <summary>
		/// Disables raycasts and sets navigation to None but leaves the button's interactable flag
		/// alone; notSelectable never goes back to false.
		/// </summary>
		public void SetNotSelectable()
		{
			notSelectable = true;
			if(_Button)
			{
				_Button.image.raycastTarget = false;
				_Button.navigation = new Navigation{ mode = Navigation.Mode.None };
			}
			if(_LevelName)
			{
				_LevelName.raycastTarget = false;
			}
		}
		public void SetLevelID(string levelID)
		{
			this.levelID = levelID;
			if(_LevelName)
			{
				_LevelName.text = Localization.GetSubstitution(levelID);
			}
		}
		public bool IsLevel(GameObject go)
		{
			return _Button && go == _Button.gameObject;
		}

		public void ShowOpenEffect()
		{
			if(_OpenEffect)
			{
				_OpenEffect.SetActive(true);
			}
		}
		public void ShowTargetEffect()
		{
			if(_TargetEffect)
			{
				_TargetEffect.SetActive(true);
			}
		}

		void Show(bool show)
		{
			if(_Button)
			{
				_Button.gameObject.SetActive(show);
			}

			if(_ShowObjects)
			{
				_ShowObjects.SetActive(show);
			}

			if(_HideObjects)
			{
				_HideObjects.SetActive(!show);
			}
		}

		/// <summary>
		/// Does nothing until Init has stored a callback.
		/// </summary>
		public void LoadLevel()
		{
			if(m_loadLevel != null)
			{
				m_loadLevel(levelID);
			}
		}
	}
}
