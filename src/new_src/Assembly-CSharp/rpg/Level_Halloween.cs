/*
 * Runs a wave-based survival level as a loop of three states. WaitForWave lasts until the player
 * uses the start-wave object. Wave opens the gates and spawns enemies from spawn points whose
 * schedules are loaded from JSON. WaitForDoors closes the gates, posts the score and, after five
 * seconds, hands out experience and the next chest. Enemies announced by the game-item-added event
 * are queued, given the first hero as their target in Update, and tracked so a wave ends when all
 * of them are dead; the level is won by destroying a chosen object or by clearing a set wave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using pellavel;
using pellavel.unity;
using rpg.bd;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace rpg
{
	public class Level_Halloween : Level_Survival
	{
		/// <summary>
		/// Inspector settings for one wave, matched to m_waveIndex: _Experience is granted to
		/// heroes after the wave, and _Duration is the spawning time in seconds.
		/// </summary>
		[Serializable]
		public class Wave
		{
			public int _Experience = 0;

			public float duration { get { return _Duration; } }
			public float _Duration = 1f;
		}

		/// <summary>
		/// Reward for one wave, matched by index: clearing wave N opens chest N's cage, unlocks the
		/// chest, lights it and darkens chest N-1.
		/// </summary>
		[Serializable]
		public class Chest
		{
			public HeroInteractionObject _Chest;
			public HIO_StateMachine _Cage;
			public SimpleLight _Light;
		}

		/// <summary>
		/// Spawn schedule read from JSON in Init; waves is indexed by the level's wave index, and a
		/// point with fewer entries stays idle in later waves.
		/// </summary>
		[DataContract]
		public class SpawnPoint
		{
			[DataContract]
			public class Wave
			{
				/// <summary>
				/// One weighted choice: prob is the weight handed to RandomItemGenerator, and each
				/// pick creates count enemies of enemyID.
				/// </summary>
				[DataContract]
				public class Spawn : IRandomItemGeneratorItem
				{
					[DataMember]
					public string enemyID { get; private set; }

					[DataMember]
					public float prob { get; private set; }

					[DataMember]
					public int count { get; private set; }

					public bool IsValid()
					{
						return !string.IsNullOrEmpty(enemyID) && count > 0;
					}
					float IRandomItemGeneratorItem.probability { get { return prob; } }
				}
				[DataMember]
				public float spawnInterval { get; private set; }

				[DataMember]
				public Spawn[] spawns { get; private set; }

				/// <summary>
				/// Null until Init runs, which Wave_Enter does each time this wave becomes active.
				/// </summary>
				public RandomItemGenerator<Spawn> spawnGenerator { get; private set; }

				public bool IsValid()
				{
					return spawnInterval > 0 && spawns != null && spawns.Length > 0 && spawns.All(s => s != null && s.IsValid());
				}
				public void Init()
				{
					spawnGenerator = new RandomItemGenerator<Spawn>(spawns);
				}
			}

			public bool IsValid()
			{
				return waves != null && waves.Length > 0 && waves.All(w => w != null && w.IsValid());
			}

			[DataMember]
			public Wave[] waves { get; private set; }

			/// <summary>
			/// Runtime state rather than JSON data: position comes from the scene spawn in Init,
			/// wave is the active entry or null when idle, and timeSinceLastSpawn counts up only
			/// while spawning.
			/// </summary>
			public Transformation position;

			public double timeSinceLastSpawn;
			public Wave wave;
		}

		[SerializeField] Wave[] _Waves = null;
		[SerializeField] SurvivalSpawn[] _SpawnPoints = null;
		[SerializeField] HIO_StateMachine[] _Gates = null;
		[SerializeField] float _GatesOpenDelay = 0f;
		[SerializeField] HeroInteractionObject _StartWaveInteractable = null;
		[SerializeField] Chest[] _Chests = null;
		[SerializeField] float _ShowWinScreenDelay = 0f;
		[SerializeField] GameItemObject _DestroyToWinObject = null;
		[SerializeField] bool _IsHalloween = false;

		[Header("Navmesh")]
		[SerializeField] bool _BuildCustomNavmesh = false;
		[SerializeField] int _NavMeshTileSizeOverride = 0;

		[Header("Test")]
		[SerializeField] Test _Test = null;

		[Serializable]
		class Test
		{
			public int _StartWave = 0;
			public Wave[] _Waves = null;

			[Serializable]
			public class Wave
			{
				public int _HeroLevel = 1;
				public int _HeroHealth = 0;
				public int _HeroDamage = 0;
				public int _HeroArmor = 0;
				public int _HeroBlock = 0;
				public string _Weapon = null;
				public string _Hat = null;
				public string _Shield = null;
				public Skill[] _Skills = null;

				[Serializable]
				public class Skill
				{
					public rpg.gameitem.Hero.SkillType _Skill;
					public int _SkillLevel;
				}
			}
		}

		/// <summary>
		/// m_enemiesToSetup holds loids of added enemies not yet targeted; m_enemies holds set-up
		/// enemies, which decide when WaitForKillingAll ends.
		/// </summary>
		List<SpawnPoint> m_points = new List<SpawnPoint>();
		List<string> m_enemiesToSetup = new List<string>();
		List<Enemy_BD> m_enemies = new List<Enemy_BD>();
		/// <summary>
		/// Set to -1 by Init and incremented on entering each wave, so it indexes _Waves, _Chests
		/// and SpawnPoint.waves for the current or last wave.
		/// </summary>
		int m_waveIndex = 0;
		int m_completedWaveCount = 0;
		bool m_win = false;
		SceneTargetWrapper m_targetWrapper = null;

		public override int currentWave { get { return m_waveIndex; } }
		public override int completedWaveCount { get { return m_completedWaveCount; } }

		protected override bool hasCustomNavmesh { get { return _BuildCustomNavmesh; } }
		protected override int navMeshTileSizeOverride { get { return _NavMeshTileSizeOverride; } }

		StateMachine<State> m_stateMachine;
		const int MAX_ENEMIES = 40;

		void WaitForDoors(int experience)
		{
			var ps = new WaitForDoorsParams();
			ps.experience = experience;
			m_stateMachine.SetState(State.WaitForDoors, ps);
		}
		void WaitForDoors_Enter(WaitForDoorsParams p)
		{
			OpenGates(false);

			var score = GameHelpers.CalculateSurvivalScore();
			App.social.SendSurvivalScores(leaderboardID, score);
		}
		void WaitForDoors_Update(float dt, WaitForDoorsParams p)
		{
			p.time += dt;

			// Fixed five-second pause; leaving this state hands out the rewards in
			// WaitForDoors_Leave.
			if(p.time >= 5)
			{
				WaitForWave();
			}
		}
		void WaitForDoors_Leave(WaitForDoorsParams p)
		{
			m_completedWaveCount++;

			// Dead heroes are resurrected only if at least one hero survived; if all died, nobody
			// is revived and no experience is given.
			var toResurrect = App.game.heroes.Any(h => h.alive);
			if(toResurrect)
			{
				foreach(var h in App.game.heroes)
				{
					if(!h.alive)
					{
						App.game.ResurrectHero(h.instanceID);
					}
					h.AddExperience(p.experience);
				}
			}

			QHEvents.SendA2M_Interact(App.game.firstHeroID, _StartWaveInteractable.loid);

			// Example: after the first wave m_waveIndex is 0, so chest 0 opens and lights; after
			// the second, chest 1 lights and chest 0 goes dark. Waves past the chest count give no
			// chest.
			if(m_waveIndex < _Chests.Length)
			{
				var ch = _Chests[m_waveIndex];
				if(ch._Cage)
				{
					QHEvents.SendM2M_SMSetState(ch._Cage.loid, "open");
				}
				if(ch._Chest)
				{
					ch._Chest.LockInteraction(false);
				}
				if(ch._Light)
				{
					ch._Light.enabled = true;
				}
				if(m_waveIndex > 0)
				{
					var pch = _Chests[m_waveIndex - 1];
					if(pch._Light)
					{
						pch._Light.enabled = false;
					}
				}
			}

			// With 5 waves, clearing index 3 calls OnWin instead of showing the window, unless a
			// destroy-to-win object is set, in which case neither happens; other waves show a
			// 1-based wave number.
			if(m_waveIndex != (_Waves.Length - 2))
			{
				ClientEvents.SendEvent("show_survival_wave_complete_window", m_waveIndex + 1);
			}
			else if(!m_win && !_DestroyToWinObject)
			{
				OnWin(false);
			}
		}
		void WaitForWave()
		{
			var ps = new WaitForWaveParams();
			m_stateMachine.SetState(State.WaitForWave, ps);
		}
		void WaitForWave_Enter(WaitForWaveParams p)
		{
		}
		void WaitForWave_Update(float dt, WaitForWaveParams p)
		{
		}
		void WaitForWave_Leave(WaitForWaveParams p)
		{
		}
		void DoWave()
		{
			var ps = new WaveParams();
			m_stateMachine.SetState(State.Wave, ps);
		}
		/// <summary>
		/// OnInteracted only calls DoWave while m_waveIndex + 1 is inside _Waves, so the increment
		/// keeps the index valid.
		/// </summary>
		void Wave_Enter(WaveParams wp)
		{
			m_enemies.Clear();

			m_waveIndex++;
			wp.wave = _Waves[m_waveIndex];

			foreach(var p in m_points)
			{
				p.wave = null;
				if(p.waves.Length > m_waveIndex)
				{
					p.wave = p.waves[m_waveIndex];
					p.wave.Init();
					// Example: an interval of 10 starts the timer at 7, so the first spawn comes 3
					// seconds after the gates open; an interval of 2 clamps to 0 and spawns after
					// 2 seconds.
					p.timeSinceLastSpawn = p.wave.spawnInterval - 3;
					if(p.timeSinceLastSpawn < 0) p.timeSinceLastSpawn = 0;
				}
			}

			ClientEvents.SendEvent("hide_survival_wave_complete_window");
			ClientEvents.SendEvent("show_survival_wave_window", m_waveIndex + 1);
		}
		void Wave_Update(float dt, WaveParams wp)
		{
			wp.stateTime += dt;

			switch(wp.state)
			{
				// No spawning and no duration count happen until the gates open.
				case WaveParams.State.Starting:
				{
					if(wp.stateTime >= _GatesOpenDelay)
					{
						OpenGates(true);

						wp.state = WaveParams.State.Wave;
						wp.stateTime = 0;
					}
				}
				break;

				case WaveParams.State.Wave:
				{
					if(wp.stateTime >= wp.wave.duration)
					{
						wp.state = WaveParams.State.WaitForKillingAll;
						wp.stateTime = 0;
					}
					else
					{
						// The total is fetched at most once per frame, only when some point is
						// due, and is then raised locally for each spawn.
						int enemyCount = -1;
						foreach(var p in m_points)
						{
							if(p.wave == null)
							{
								continue;
							}

							p.timeSinceLastSpawn += dt;
							if(p.timeSinceLastSpawn >= p.wave.spawnInterval)
							{
								if(enemyCount == -1) // lazy calculation
								{
									enemyCount = GameHelpers.GetTotalEnemies();
								}
								// The whole point loop stops for this frame without resetting the
								// timer, so the due point retries next frame.
								if(enemyCount > MAX_ENEMIES)
								{
									break;
								}

								p.timeSinceLastSpawn = 0;
								var spawn = p.wave.spawnGenerator.GetItem();
								for(int i = 0; i < spawn.count; i++)
								{
									var item = GameItemManager.CreateGameItem(spawn.enemyID);
									if(item)
									{
										var lr = App.game.GetCurrentLocation().AddRuntimeObject(item, p.position);
										if(lr != null)
										{
											// Init subscribes OnGameItemAdded to
											// M2A_GameItemAdded; items that fail to be created or
											// placed are not counted.
											QHEvents.SendM2A_GameItemAdded(QHEvents.GameItemAddedParams.Create(item, lr.loid, lr.transform.position));
											++enemyCount;
											// This ends only the current spawn's loop; the next
											// due point meets the check above and stops the frame.
											if(enemyCount > MAX_ENEMIES)
											{
												break;
											}
										}
									}
								}
							}
						}
					}
				}
				break;

				case WaveParams.State.WaitForKillingAll:
				{
					// Destroyed or dead enemies count as cleared; an empty list ends the wave at
					// once, and enemies still in m_enemiesToSetup are not checked.
					if(m_enemies.All(e => !e ||  !e.behavior.asEnemy.alive))
					{
						WaitForDoors(wp.wave._Experience);
					}
				}
				break;
			}
		}
		void Wave_Leave(WaveParams p)
		{
			m_enemies.Clear();

			ClientEvents.SendEvent("hide_survival_wave_window");
		}

		enum State
		{
			None,
			WaitForWave,
			Wave,
			WaitForDoors,
		}

		class WaitForDoorsParams
		{
			public float time = 0;
			public int experience;
		}
		class WaitForWaveParams
		{
		}
		class WaveParams
		{
			public enum State
			{
				Starting,
				Wave,
				WaitForKillingAll,
			}
			public State state = State.Starting;
			public double stateTime = 0;

			public Wave wave;
		}

		public override void Init()
		{
			base.Init();

			AotHelper.EnsureList<Wave>();
			AotHelper.EnsureList<SpawnPoint.Wave.Spawn>();

			if(_IsHalloween)
			{
				STAT.OnEventStarted("halloween");
			}
			else
			{
				STAT.OnEventStarted("survival");
			}

			var dataReader = new DataReader<string>(new AssetDataReader(), new DataSerializer_Json());

			// A null load is skipped silently and an invalid one is logged and skipped, so
			// m_points can be shorter than _SpawnPoints.
			foreach(var survivalSpawn in _SpawnPoints)
			{
				var sp = dataReader.Load<SpawnPoint>("Survivals/" + survivalSpawn.spawn);
				if(sp != null)
				{
					if(!sp.IsValid())
					{
						LOG.ErrorF("Level_Halloween.Init: invalid spawn point {0}", survivalSpawn.spawn);
						continue;
					}
					sp.position = new Transformation(survivalSpawn.transform);
					m_points.Add(sp);
				}
			}

			// Every chest needs _Chest set, since it is locked here without a check; the light is
			// optional.
			foreach(var ch in _Chests)
			{
				ch._Chest.LockInteraction(true);
				if(ch._Light)
				{
					ch._Light.enabled = false;
				}
			}

			m_waveIndex = -1;
			m_stateMachine = new StateMachine<State>(this);

			// Only this cycle is registered: WaitForWave, then Wave, then WaitForDoors, then back
			// to WaitForWave.
			m_stateMachine.AddTransition(State.None, State.WaitForWave);
			m_stateMachine.AddTransition(State.WaitForWave, State.Wave);
			m_stateMachine.AddTransition(State.Wave, State.WaitForDoors);
			m_stateMachine.AddTransition(State.WaitForDoors, State.WaitForWave);

			m_stateMachine.SetState(State.WaitForWave);

			GameEvents.SubscribeForEvent<Level_Halloween>(QHEventType.A2M_Interact, this, (Level_Halloween me, IEvent e) =>
			{
				me.OnInteracted(e);
			});
			GameEvents.SubscribeForEvent<Level_Halloween>(QHEventType.M2A_GameItemAdded, this, (Level_Halloween me, IEvent e) =>
			{
				me.OnGameItemAdded(e);
			});
		}
		/// <summary>
		/// In state 1 it starts the next wave only if one is left and the level is idle, and it
		/// locks and hides the object either way; in state 0 it unlocks it.
		/// </summary>
		private void OnInteracted(IEvent e)
		{
			if(e.asString != _StartWaveInteractable.loid)
			{
				return;
			}

			if(_StartWaveInteractable.behavior.asSM.state == "1")
			{
				if(m_waveIndex + 1 < _Waves.Length && m_stateMachine.state == State.WaitForWave)
				{
					DoWave();
				}
				_StartWaveInteractable.LockInteraction(true);
				_StartWaveInteractable.ShowUI(false);
			}
			else if(_StartWaveInteractable.behavior.asSM.state == "0")
			{
				_StartWaveInteractable.LockInteraction(false);
			}
		}
		/// <summary>
		/// An item counts as an enemy by its live object or by its item ID; duplicates are ignored,
		/// and Update finishes the setup.
		/// </summary>
		private void OnGameItemAdded(IEvent e)
		{
			var p = e.As<QHEvents.GameItemAddedParams>();
			if(p == null)
			{
				return;
			}

			if((p.gameItem && p.gameItem.type == GameItem.Type.Enemy) || GameItem.GetGameItemType(p.itemID) == GameItem.Type.Enemy)
			{
				if(!m_enemiesToSetup.Contains(p.loid))
				{
					m_enemiesToSetup.Add(p.loid);
				}
			}
		}
		private void OpenGates(bool open)
		{
			foreach(var g in _Gates)
			{
				if(!g)
				{
					continue;
				}

				QHEvents.SendM2M_SMSetState(g.loid, open ? "open" : "closed");
			}
		}
		/// <summary>
		/// The guard stops the object win and the wave win from both running; goToMainMenu is true
		/// for the object win and false for the wave win.
		/// </summary>
		private void OnWin(bool goToMainMenu)
		{
			if(m_win)
			{
				return;
			}
			m_win = true;

			if(_IsHalloween)
			{
				App.gameData.SetGameEvent("halloween");
				App.ForceSaveGameData();
			}

			App.social.CompleteSurvivalAchievement(achievementID);

			Coroutiner.RunInSeconds(() => ClientEvents.SendEvent("show_survival_win_window", goToMainMenu), _ShowWinScreenDelay);
		}

		protected override void Update()
		{
			base.Update();

			if(!ready)
			{
				return;
			}

			// Until the first hero exists, Update returns early, so no enemy setup, win check or
			// state update happens.
			if(m_targetWrapper == null)
			{
				var hero = GameItemObject.GetByLOID<rpg.gameobject.Hero>(App.game.firstHeroID);
				if(!hero)
				{
					return;
				}
				m_targetWrapper = new SceneTargetWrapper(hero.sceneTarget);
			}

			// Walking backwards keeps RemoveAt from skipping entries; enemies whose object or
			// behaviour tree is not ready stay queued.
			for(var i = m_enemiesToSetup.Count - 1; i >= 0; i--)
			{
				var enemy = GameItemObject.GetByLOID<Enemy_BD>(m_enemiesToSetup[i]);
				if(enemy && enemy.behaviorTree)
				{
					m_enemiesToSetup.RemoveAt(i);

					// The large radius and the setTarget event aim every spawned enemy at the
					// first hero.
					enemy.SetTargetDetectorRadius(1000f);

					enemy.behaviorTree.SendEvent<object>("setTarget", m_targetWrapper);

					m_enemies.Add(enemy);
				}
			}

			if(!m_win && _DestroyToWinObject && !_DestroyToWinObject.sceneTarget.alive)
			{
				OnWin(true);
			}

			var dt = GameTime.gameDeltaTime;
			m_stateMachine.ManualUpdate(dt);
		}
	}
}
