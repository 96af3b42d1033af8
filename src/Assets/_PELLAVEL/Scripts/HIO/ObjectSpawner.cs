using UnityEngine;
using pellavel;
using Rewired;
using rpg.game;
using rpg.location;
using rpg.ui;
using pellavel.unity;
using rpg.gameitem;

namespace rpg.gameobject
{
	/// <summary>
	/// Spawn point whose item creation is limited to the master client.
	/// </summary>
	public class ObjectSpawner : Spawn
	{
		/// <summary>
		/// Detector whose triggered objects are checked against the last spawned loid.
		/// </summary>
		[SerializeField] private TriggerGameObjectDetector _ObjectDetector;
		/// <summary>
		/// A value of 0 or below turns off timed spawning in Update, leaving only SpawnChecked.
		/// </summary>
		[SerializeField] private float _SpawnInterval;
		[SerializeField] private bool _DropObjects;
		[SerializeField] private bool _OnlyOne;
		[SerializeField] private Transform _SpawnPoint;

		/// <summary>
		/// Location-side spawn behaviour that performs the spawn and records whether and what it
		/// spawned.
		/// </summary>
		rpg.location.Spawn m_spawn;
		double m_spawnTime;

		/// <summary>
		/// Starts the interval clock at initialization, so the first timed spawn waits one full
		/// interval.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			m_spawn = behavior.asSpawn;
			m_spawnTime = GameTime.gameTime;
		}

		public void SpawnChecked()
		{
			if (initialized && App.isMaster && !IsSpawnedObjectPresent())
				DoSpawn();
		}

		void Update()
		{
			if (!initialized || !App.isMaster || _SpawnInterval <= 0f)
				return;

			var time = GameTime.gameTime;
			// While a spawned object is present, the timer keeps resetting, so the interval counts
			// from when it disappeared.
			if (IsSpawnedObjectPresent())
			{
				m_spawnTime = time;
				return;
			}

			// Example: with an interval of 10 and the last reset at 100, spawning happens at game
			// time 110 or later.
			if (m_spawnTime + _SpawnInterval > time)
				return;

			DoSpawn();
		}

		bool IsSpawnedObjectPresent()
		{
			// With _OnlyOne, the spawned flag alone decides, wherever the object is.
			if (_OnlyOne && m_spawn.spawned)
				return true;

			// When a spawned loid is known, the object counts as present only while it is inside
			// the detector trigger; moving it out allows another spawn.
			if (!string.IsNullOrEmpty(m_spawn.spawnedLOID))
			{
				foreach (var o in _ObjectDetector.triggedGameObjects)
				{
					if (o && o.loid == m_spawn.spawnedLOID)
						return true;
				}
				return false;
			}
			if (m_spawn.spawned)
				return true;

			return false;
		}

		void DoSpawn()
		{
			// The timer resets before spawning, so the next interval is measured from this spawn.
			m_spawnTime = GameTime.gameTime;
			// Spawns at the first hero's level, at the spawn point if one is set, otherwise with
			// the spawn's own default position.
			if (_SpawnPoint)
				m_spawn.DoSpawn(App.game.firstHero.level, new Position(_SpawnPoint.position));
			else
				m_spawn.DoSpawn(App.game.firstHero.level);
		}

		protected override void OnGameEvent(IEvent e)
		{
			switch(e.eventType)
			{
				case QHEventType.M2A_CustomEvent:
					{
						// A 'dropped' event names a spawned object; if that object is a carried
						// item, it is dropped with zero velocity.
						var p = e.As<QHEvents.ObjectSpawnerDropEvent>();
						if (p != null)
						{
							switch(p.eventName)
							{
								case "dropped":
                                    {
                                        var o = GameItemObject.GetByLOID(p.loid);
                                        if (o)
                                        {
                                            var carriedItem = o as HIO_CarriedItem;
                                            if (carriedItem)
                                                carriedItem.OnDrop(Vector3.zero);
                                        }
                                        break;
                                    }
							}
						}
						break;
					}
				case QHEventType.M2M_Spawned:
					{
						if (_DropObjects)
						{
							// With dropping enabled, each spawn reported to this object is
							// broadcast so that clients handling it drop the new item.
							QHEvents.SendM2A_CustomEvent(loid, new QHEvents.ObjectSpawnerDropEvent()
							{
								eventName = "dropped",
								loid = e.asString
							});
						}
						break;
					}
			}
			// Base handling runs after both cases above.
			base.OnGameEvent(e);
		}
	}
}
