/*
 * Holds game-wide tuning data in one Unity component whose nested serializable groups are filled
 * in the Inspector. These cover map look, world map odds, combat and difficulty, shops, sound and
 * lighting, alongside fixed constants for scene names, resource paths and links. Init loads the
 * single shared copy from resources, and static accessors such as game and sound read their group
 * through that copy, so Init has to run first. Most groups keep private serialized fields behind
 * read-only properties, while XRayMaterials, OutlineMaterials and Lights expose public fields
 * instead.
 */
using System;
using System.Linq;
using rpg.game;
using pellavel.unity;
using UnityEngine;
using UnityEngine.Audio;



namespace rpg
{
	using pellavel.unity;



	public class GlobalParams : MonoBehaviour
	{
		/// <summary>
		/// Settings for drawing maps and fog of war. The colour matrix starts as the identity, and
		/// the shaders and object stay empty until assigned in the Inspector.
		/// </summary>
		[Serializable]
		public class Map
		{
			[SerializeField] Color _BackColor = Color.black;
			[SerializeField] Matrix4x4 _SepiaColorMatrix = Matrix4x4.identity;
			[SerializeField] Shader _Shader;
			[SerializeField] Shader _FogOfWarShader;
			[SerializeField] GameObject _FogOfWarPlayer;

			public Color backColor { get { return _BackColor; } }
			public Matrix4x4 sepiaColorMatrix { get { return _SepiaColorMatrix; } }
			public Shader shader { get { return _Shader; } }
			public Shader fogOfWarShader { get { return _FogOfWarShader; } }
			public GameObject fogOfWarPlayer { get { return _FogOfWarPlayer; } }
		}



		/// <summary>
		/// Travel odds and speeds for the world map. The two speeds have no initializer, so they
		/// are 0 unless the Inspector sets them.
		/// </summary>
		[Serializable]
		public class WorldMap
		{
			[SerializeField] float _RoadEventProb = 0.7f;
			[SerializeField] float _EncounterProb = 0.3f;
			[SerializeField] float _TreasureProb = 0.3f;
			[SerializeField] float _HeroSpeed;
			[SerializeField] float _ShipSpeed;

			public float heroSpeed { get { return _HeroSpeed; } }
			public float shipSpeed { get { return _ShipSpeed; } }
			public float roadEventProb { get { return _RoadEventProb; } }
			public float encounterProb { get { return _EncounterProb; } }
			public float treasureProb { get { return _TreasureProb; } }
		}



		/// <summary>
		/// This group, OutlineMaterials and Lights expose public fields, so any code holding the
		/// instance can change them at run time, not only the Inspector.
		/// </summary>
		[Serializable]
		public class XRayMaterials
		{
			public Color _Color = Color.gray;
			public float _MinDist = 1;
			public float _MaxDist = 5;
		}



		[Serializable]
		public class OutlineMaterials
		{
			public float _Width = 0.0015f;
		}



		[Serializable]
		public class Lights
		{
			public float _MaxIntensity = 1;
			public Color _Ambient = Color.black;
		}



		/// <summary>
		/// Item lists per vendor and counts of appearance options. Each getter hands out the
		/// serialized array itself, so editing a returned array changes the shared settings.
		/// </summary>
		[Serializable]
		public class Shop
		{
			[SerializeField] string[] _SmithItems;
			[SerializeField] string[] _HucksterItems;
			[SerializeField] string[] _WorkerItems;
			[SerializeField] string[] _BoilerItems;
			[SerializeField] string[] _DealerItems;
			[SerializeField] string[] _PumpkinSellerItems;
			[SerializeField] string[] _RoyalSmithItems;
			[SerializeField] string[] _WitchItems;
			[SerializeField] string[] _CitadelWorkerItems;
			[SerializeField] int _HairCount;
			[SerializeField] int _GlassesCount;
			[SerializeField] int _MaskCount;
			[SerializeField] int _BodyCount;

			public string[] smithItems { get { return _SmithItems; } }
			public string[] hucksterItems { get { return _HucksterItems; } }
			public string[] workerItems { get { return _WorkerItems; } }
			public string[] boilerItems { get { return _BoilerItems; } }
			public string[] dealerItems { get { return _DealerItems; } }
			public string[] pumpkinSellerItems { get { return _PumpkinSellerItems; } }
			public string[] royalSmithItems { get { return _RoyalSmithItems; } }
			public string[] witchItems { get { return _WitchItems; } }
			public string[] citadelWorkerItems { get { return _CitadelWorkerItems; } }
			public int hairCount { get { return _HairCount; } }
			public int glassesCount { get { return _GlassesCount; } }
			public int maskCount { get { return _MaskCount; } }
			public int bodyCount { get { return _BodyCount; } }
		}



		/// <summary>
		/// Audio setup: the mixer, a list of per-chapter music sets and one world map clip.
		/// </summary>
		[Serializable]
		public class Sound
		{
			/// <summary>
			/// Clip lists for general play, dungeons and interiors within one set. The getters
			/// return the serialized arrays themselves.
			/// </summary>
			[Serializable]
			public class Music
			{
				[SerializeField] AudioClip[] _GameMusic;
				[SerializeField] AudioClip[] _DungeonMusic;
				[SerializeField] AudioClip[] _InteriorMusic;

				public AudioClip[] gameMusic { get { return _GameMusic; } }
				public AudioClip[] dungeonMusic { get { return _DungeonMusic; } }
				public AudioClip[] interiorMusic { get { return _InteriorMusic; } }
			}



			[SerializeField] AudioMixer _Mixer;
			[SerializeField] Music[] _Chapters;
			[SerializeField] AudioClip _WorldMapMusic;

			public AudioMixer mixer { get { return _Mixer; } }
			public Music[] chapters { get { return _Chapters; } }
			public AudioClip worldMapMusic { get { return _WorldMapMusic; } }
		}



		/// <summary>
		/// Gameplay-wide tuning: highlights, terrain, drowning, dungeon wall fading, navmesh sizes,
		/// spatial audio presets and the difficulty table.
		/// </summary>
		[Serializable]
		public class Game
		{
			/// <summary>
			/// One difficulty's scaling, read through IGameDifficulty. Single multipliers default
			/// to 1, and the guide pointer and later changes are on by default.
			/// </summary>
			[Serializable]
			public class GameDifficulty : IGameDifficulty
			{
				[SerializeField] string _Name;

				[SerializeField] float _EnemyHealthMultiplier = 1;
				[SerializeField] float _EnemyDamageMultiplier = 1;
				[SerializeField] float _EnemySpawnMultiplier = 1;
				/// <summary>
				/// Co-op tables with one value per player count, four entries by default to match
				/// MAX_PLAYERS. Slot 0 holds the value for one player.
				/// </summary>
				[SerializeField] float[] _CoopEnemyHealthMultiplier = new float[] { 1, 1, 1, 1 };
				[SerializeField] float[] _CoopEnemyDamageMultiplier = new float[] { 1, 1, 1, 1 };
				[SerializeField] float[] _CoopEnemySpawnMultiplier = new float[] { 1, 1, 1, 1 };
				[SerializeField] float[] _CoopCrystalDropMultiplier = new float[] { 1, 1, 1, 1 };
				[SerializeField] float _HealerMultiplier = 1;
				[SerializeField] float _PriceMultiplier = 1;
				[SerializeField] float _EnemyXPMultiplier = 1;
				[SerializeField] LootWhenDie _LootWhenDie = LootWhenDie.Drop;
				[SerializeField] bool _SaveBossHP;
				[SerializeField] bool _ShowGuidePointer = true;
				[SerializeField] bool _CanBeChanged = true;

				public float enemyHealthMultiplier { get { return _EnemyHealthMultiplier; } }
				public float enemyDamageMultiplier { get { return _EnemyDamageMultiplier;; } }
				public float enemySpawnMultiplier { get { return _EnemySpawnMultiplier; } }
				public float healerMultiplier { get { return _HealerMultiplier; } }
				public float priceMultiplier { get { return _PriceMultiplier; } }
				public float enemyXPMultiplier { get { return _EnemyXPMultiplier; } }
				public bool saveBossHP { get { return _SaveBossHP; } }
				public LootWhenDie lootWhenDie { get { return _LootWhenDie; } }
				public bool showGuidePointer { get { return _ShowGuidePointer; } }
				public bool canBeChanged { get { return _CanBeChanged; } }

				/// <summary>
				/// Subtracts one from the player count and clamps the result into the table. With
				/// four entries, 1 player reads slot 0 and 3 players read slot 2, while 0 and 6
				/// players clamp to slots 0 and 3. An empty table has no valid slot, so each table
				/// needs at least one entry.
				/// </summary>
				public float GetCoopEnemyHealthMultiplier( int playerCount )
				{
					return _CoopEnemyHealthMultiplier[ Mathf.Clamp( playerCount - 1, 0, _CoopEnemyHealthMultiplier.Length - 1 ) ];
				}

				/// <summary>
				/// Same player-count mapping as the health table, applied to the damage table.
				/// </summary>
				public float GetCoopEnemyDamageMultiplier( int playerCount )
				{
					return _CoopEnemyDamageMultiplier[ Mathf.Clamp( playerCount - 1, 0, _CoopEnemyDamageMultiplier.Length - 1 ) ];
				}

				/// <summary>
				/// Same player-count mapping as the health table, applied to the spawn table.
				/// </summary>
				public float GetCoopEnemySpawnMultiplier( int playerCount )
				{
					return _CoopEnemySpawnMultiplier[ Mathf.Clamp( playerCount - 1, 0, _CoopEnemySpawnMultiplier.Length - 1 ) ];
				}

				/// <summary>
				/// Same player-count mapping as the health table, applied to the crystal drop
				/// table.
				/// </summary>
				public float GetCoopCrystalDropMultiplier( int playerCount )
				{
					return _CoopCrystalDropMultiplier[ Mathf.Clamp( playerCount - 1, 0, _CoopCrystalDropMultiplier.Length - 1 ) ];
				}
			}



			[SerializeField] Color _ObjectClickHighlightColor = Color.white;
			[SerializeField] float _ObjectClickHighlightDuration = 0.2f;
			[SerializeField] Color _DamageHighlightColor = Color.white;
			[SerializeField] float _DamageHighlightDuration = 0.2f;
			[SerializeField] Color _UIDisabledColor;
			[SerializeField] float _SkillLightingMaxDistance = 5.0f;
			/// <summary>
			/// Sized by DIFFICULTY_COUNT. GetDifficulty reads slots 0 to 2, so the Inspector list
			/// must keep three entries in Easy, Normal, Hard order.
			/// </summary>
			[SerializeField] GameDifficulty[] _Difficulties = new GameDifficulty[ DIFFICULTY_COUNT ];
			[SerializeField] AnimationCurve _DefaultSpawnCurve;

			/// <summary>
			/// Header only adds a label above the following fields in the Inspector; it changes
			/// neither storage nor values.
			/// </summary>
			[Header( "Terrain" )]
			[SerializeField] float _SwampSpeedMultiplier = 0.4f;

			[Header( "Drown" )]
			[SerializeField] float _DrownSpeed = 0.1f;
			[SerializeField] float _DrownDamageDepthPercent = 0.4f;
			[SerializeField] float _DrownDieDepthPercent = 0.7f;
			[SerializeField] int _DrownDamage = 10;
			[SerializeField] float _DrownDamageInterval = 0.7f;

			[Header( "Dungen Wall" )]
			[SerializeField] float _DungeonWallMinAlpha;
			[SerializeField] float _DungeonWallAlphaDist;
			[SerializeField] float _DungeonWallAlphaZShift;
			[SerializeField] float _DungeonWallAlphaSwitchDuration;

			/// <summary>
			/// HeroTransparentObjectsManager reads these three fields, together with
			/// _DungeonWallMinAlpha. It uses them as its capsule radius, the hold time before
			/// fading back, and the fade length.
			/// </summary>
			[Header( "Dungeon Wall" )]
			[SerializeField] float _DungeonWallFadeDelay;
			[SerializeField] float _DungeonWallFadeDuration;
			[SerializeField] float _DungeonWallHeroCastRadius;

			[Header( "Navmesh" )]
			[SerializeField] int _NavMeshTileSize = 32;
			[SerializeField] float _NavMeshVoxelSize = 0.5f;

			[SerializeField] AutoSound _Default3DAudioSource;
			[SerializeField] AutoSound _Near3DAudioSource;
			[SerializeField] AutoSound _Far3DAudioSource;
			[SerializeField] AudioClip _DropSound;

			public Color objectClickHighlightColor { get { return _ObjectClickHighlightColor; } }
			public float objectClickHighlightDuration { get { return _ObjectClickHighlightDuration; } }
			public Color damageHighlightColor { get { return _DamageHighlightColor; } }
			public float damageHighlightDuration { get { return _DamageHighlightDuration; } }
			public Color uiDisabledColor { get { return _UIDisabledColor; } }
			public float swampSpeedMultiplier { get { return _SwampSpeedMultiplier; } }
			public float drownSpeed { get { return _DrownSpeed; } }
			public float drownDamageDepthPercent { get { return _DrownDamageDepthPercent; } }
			public float drownDieDepthPercent { get { return _DrownDieDepthPercent; } }
			public int drownDamage { get { return _DrownDamage; } }
			public float drownDamageInterval { get { return _DrownDamageInterval; } }
			public float dungeonWallMinAlpha { get { return _DungeonWallMinAlpha; } }
			/// <summary>
			/// Exposes _DungeonWallAlphaDist under a different name.
			/// </summary>
			public float dungeonWallMaxAlphaDist { get { return _DungeonWallAlphaDist; } }
			public float dungeonWallAlphaZShift { get { return _DungeonWallAlphaZShift; } }
			public float dungeonWallAlphaSwitchDuration { get { return _DungeonWallAlphaSwitchDuration; } }
			public float dungeonWallFadeDelay { get { return _DungeonWallFadeDelay; } }
			public float dungeonWallFadeDuration { get { return _DungeonWallFadeDuration; } }
			public float dungeonWallHeroCastRadius { get { return _DungeonWallHeroCastRadius; } }
			public float skillLightingMaxDistance { get { return _SkillLightingMaxDistance; } }
			public AnimationCurve defaultSpawnCurve { get { return _DefaultSpawnCurve; } }
			public int navMeshTileSize { get { return _NavMeshTileSize; } }
			public float navMeshVoxelSize { get { return _NavMeshVoxelSize; } }
			public AutoSound default3DAudioSource { get { return _Default3DAudioSource; } }
			public AutoSound near3DAudioSource { get { return _Near3DAudioSource; } }
			public AutoSound far3DAudioSource { get { return _Far3DAudioSource; } }
			public AudioClip dropSound { get { return _DropSound; } }



			/// <summary>
			/// Unknown enum values fall back to the Normal slot, the same entry Normal itself gets.
			/// </summary>
			public GameDifficulty GetDifficulty( rpg.game.GameDifficulty difficulty )
			{
				switch ( difficulty ) {
				case rpg.game.GameDifficulty.Easy:
					return _Difficulties[ 0 ];
				case rpg.game.GameDifficulty.Normal:
					return _Difficulties[ 1 ];
				case rpg.game.GameDifficulty.Hard:
					return _Difficulties[ 2 ];
				}

				return _Difficulties[ 1 ];
			}

		}



		public const string gameName = "Quest Hunter";
		public const string shortGameName = "quest_hunter";

		/// <summary>
		/// Scene names gathered in one place for code that loads or checks scenes by name.
		/// </summary>
		public const string mainMenuSceneName = "MainMenu";
		public const string chooseUserSceneName = "choose_user";
		public const string xboxSignInSceneName = "xbox_signin";
		public const string startupSceneName = "startup";
		public const string introSceneName = "intro";
		public const string finalSceneName = "final1";
		public const string comingSoonSceneName = "coming_soon";

		public const string MAP_PARAMS_SAVE_NAME = "world_map";

		/// <summary>
		/// Player cap. The co-op tables in GameDifficulty default to this many entries.
		/// </summary>
		public const int MAX_PLAYERS = 4;
		/// <summary>
		/// Length of the difficulty table. GetDifficulty expects exactly these three slots.
		/// </summary>
		public const int DIFFICULTY_COUNT = 3;

		/// <summary>
		/// Core data paths. LOCATIONS_PATH ends in a slash so a name can be appended directly, e.g.
		/// "Locations/" + "town" gives "Locations/town".
		/// </summary>
		public const string EXPERIENCE_PATH = "Core/Experience";
		public const string HERO_SKILLS_PATH = "Core/HeroSkills";
		public const string SPAWNS_PATH = "Core/Spawns";
		public const string ALIASES_PATH = "Core/Aliases";

		public const string LOCATIONS_PATH = "Locations/";

		public const int PERMANENT_TARGET_HEALTH = 200;
		public const float TARGET_SCALE = 2.1f;

		public const string QH_SITE_URL = "http://studio.example/questhunter";
		public const string QH_SUBSCRIBE_FOR_NEWS_URL = "http://studio.example/questhunter/#getnews";
		public const string QH_STEAM_STORE_URL = "http://store.steampowered.com/app/STEAM_APP_ID";
		public const string QH_STEAM_RATEUS_URL = "http://store.steampowered.com/recommended/recommendgame/STEAM_APP_ID";
		public const string QH_STEAM_NEWS_URL = "http://steamcommunity.com/app/STEAM_APP_ID/allnews/";
		public const string QH_STEAM_FORUM_URL = "http://steamcommunity.com/app/STEAM_APP_ID/discussions/";
		public const string QH_STEAM_PROMO_URL = "http://studio.example/spreadtheword/";
		public const string QH_WSA_STORE_URL = "ms-windows-store://pdp/?ProductId=WINDOWS_STORE_PRODUCT_ID";
		public const string QH_WSA_RATEUS_URL = "ms-windows-store://review/?ProductId=WINDOWS_STORE_PRODUCT_ID";
		public const string QH_IOS_STORE_URL = "itms-apps://itunes.apple.com/app/IOS_APP_STORE_ID";
		public const string QH_MACSTORE_STORE_URL = "macappstore://itunes.apple.com/app/MAC_APP_STORE_ID";
		public const string QH_MACSTORE_RATEUS_URL = "macappstore://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=MAC_APP_STORE_ID&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software";
		/// <summary>
		/// The generic store, rate, news, forum and promo links alias one storefront's entries
		/// above. Pointing them elsewhere means changing just these five.
		/// </summary>
		public const string QH_STORE_URL = QH_STEAM_STORE_URL;
		public const string QH_RATEUS_URL = QH_STEAM_RATEUS_URL;
		public const string QH_NEWS_URL = QH_STEAM_NEWS_URL;
		public const string QH_FORUM_URL = QH_STEAM_FORUM_URL;
		public const string QH_PROMO_URL = QH_STEAM_PROMO_URL;
		public const string SUPPORT_EMAIL = "support@studio.example";
		public const string _JALRODEX_SITE_URL = "http://studio.example";
		public const string _JALRODEX_STORE_URL = "http://studio.example/questhunter/#buy";
		public const string _JALRODEX_VK_URL = "https://vk.com/examplestudio";
		public const string _JALRODEX_FACEBOOK_URL = "https://www.facebook.com/examplestudio";
		public const string _JALRODEX_INSTAGRAM_URL = "https://www.instagram.com/examplestudio/";
		public const string _JALRODEX_TUMBLR_URL = "http://blog.studio.example/";
		public const string _JALRODEX_TWITTER_URL = "https://twitter.com/examplestudio";
		public const string _JALRODEX_YOUTUBE_URL = "https://www.youtube.com/user/examplestudio";
		public const string _JALRODEX_DISCORD_URL = "https://discord.gg/DISCORD_INVITE_CODE";
		public const string _JALRODEX_PRIVACY_URL = "http://studio.example/privacy/";
		public const string _JALRODEX_TERMS_URL = "http://studio.example/terms/";

#pragma warning disable 0169
		/// <summary>
		/// The single shared copy, which stays null until Init runs Reload.
		/// </summary>
		static GlobalParams m_instance;
#pragma warning restore 0169
		/// <summary>
		/// These are prefixes, not full names: IsDemoLevel accepts any level whose name begins with
		/// one of them.
		/// </summary>
		static string[] DEMO_LEVELS = { "level_tutorial", "level_map", "level_camp", "level_smith", "level_worker", "level_road" };



		/// <summary>
		/// These read through instance with no null check, so Init must have loaded the asset
		/// before any of them is used.
		/// </summary>
		public static Game game { get { return instance._Game; } }
		public static Map map { get { return instance._Map; } }
		public static WorldMap wordlMap { get { return instance._WorldMap; } }
		public static Shop shop { get { return instance._Shop; } }
		public static Sound sound { get { return instance._Sound; } }

		public static GlobalParams instance { get { return m_instance; } }



		/// <summary>
		/// Initializers give defaults for a freshly added component. On load, Unity overwrites them
		/// with the values stored in the asset.
		/// </summary>
		[SerializeField] Map _Map = new Map();
		[SerializeField] WorldMap _WorldMap = new WorldMap();
		[SerializeField] Game _Game = new Game();
		public XRayMaterials _XRayMaterials = new XRayMaterials();
		public OutlineMaterials _OutlineMaterials = new OutlineMaterials();
		public Lights _Lights = new Lights();
		public Lights _LightsStoryComplete = new Lights();
		public Lights _LightsDungeon = new Lights();
		[SerializeField] Shop _Shop = new Shop();
		[SerializeField] Sound _Sound = new Sound();



		/// <summary>
		/// Unity's object truth test also treats a destroyed instance as missing. Init therefore
		/// reloads when nothing was loaded or the last copy was destroyed, and otherwise keeps the
		/// current one.
		/// </summary>
		public static void Init()
		{
			if ( !m_instance )
				Reload();
		}



		/// <summary>
		/// Null or empty names are never demo levels, and any name Game.IsLevel rejects always is
		/// one. For real levels a prefix match decides, so level_camp_2 passes and level_castle
		/// does not.
		/// </summary>
		public static bool IsDemoLevel( string levelName )
		{
			if ( string.IsNullOrEmpty( levelName ) )
				return false;

			// no game levels
			if ( !rpg.game.Game.IsLevel( levelName ) )
				return true;

			return DEMO_LEVELS.Any( ln => { return levelName.StartsWith( ln ); } );
		}



		/// <summary>
		/// Loads the GlobalParams asset through ResourceHelper and keeps whatever it returns as the
		/// shared copy, replacing any earlier one.
		/// </summary>
		static void Reload()
		{
			m_instance = ResourceHelper.Load<GlobalParams>( "GlobalParams", false );
		}
	}
}
