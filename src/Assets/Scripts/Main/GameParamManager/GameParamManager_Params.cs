/*
 * A Unity component whose inspector-assigned table assets are exposed through
 * GameParamManager.IParams. GameParamManager.Init loads it from the Core/GameParamManager resource
 * and reads its tables through this interface.
 */
using rpg.gameobject;
using pellavel.store;
using pellavel.store.helpers;
using pellavel.unity;
using UnityEngine;
using xlsdata;

namespace rpg
{
	public class GameParamManager_Params : MonoBehaviour, GameParamManager.IParams
	{
		/// <summary>
		/// Each field is read-only from code. Its getter below returns the asset assigned in the
		/// prefab, so table contents change only by reassigning or editing those assets.
		/// </summary>
		[SerializeField] private Weapons _Weapons;
		[SerializeField] private Hats _Hats;
		[SerializeField] private Shields _Shields;
		[SerializeField] private Items _Items;
		/// <summary>
		/// Buildings and islands are exposed to satisfy the interface. GameParamManager.Init does
		/// not read them.
		/// </summary>
		[SerializeField] private Buildings _Buildings;
		[SerializeField] private Heroes _Heroes;
		[SerializeField] private HeroBackpack _HeroBackpack;
		[SerializeField] private Enemies _Enemies;
		[SerializeField] private Pets _Pets;
		[SerializeField] private Islands _Islands;
		[SerializeField] private Drops _Drops;
		[SerializeField] private DropItems _DropItems;
		[SerializeField] private Interactables _Interactables;
		[SerializeField] private HP _HP;

		public Weapons weapons { get { return _Weapons; } }
		public Hats hats { get { return _Hats; } }
		public Shields shields { get { return _Shields; } }
		public Items items { get { return _Items; } }
		public Buildings buildings { get { return _Buildings; } }
		public Heroes heroes { get { return _Heroes; } }
		public HeroBackpack heroBackpack { get { return _HeroBackpack; } }
		public Enemies enemies { get { return _Enemies; } }
		public Pets pets { get { return _Pets; } }
		public Islands islands { get { return _Islands; } }
		public Drops drops { get { return _Drops; } }
		public DropItems dropItems { get { return _DropItems; } }
		public Interactables interactables { get { return _Interactables; } }
		public HP hp { get { return _HP; } }
	}
}
