/*
 * Runs a chained strike in which a first target plus random nearby ones, up to MAX_CHAIN in all,
 * are hit one after another. Damage falls with each link, and an effect is stretched between each
 * pair. The instance calling Init gathers the chain and, in coop, sends the target LOIDs, which
 * peers rebuild in OnMessage. Update then walks the list on a timer. Only the Init side has an
 * attacker LOID, so only it sends hit events, while peers show just the effects.
 */
using rpg.game;
using pellavel;
using pellavel.math;
using pellavel.unity;
using pellavel.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace rpg.gameobject
{
    //--------------------------------------------------------------------------------
    public class Lighting : NetObject, NetObject.IMessage {
		const float CHAIN_RADIUS				= 3.0f;
		const int MAX_CHAIN						= 4;

		[SerializeField] AutoEffect _ChainLighting;
        [SerializeField] float _ChainDelay;

        private class Target {
            public SceneTarget target;
            public float height;
            public bool processed;
            /// <summary>
            /// Aim point sits 0.2 below the top of the target's first solid collider.
            /// </summary>
            public Vector3 lightingPos									{ get { return target.GetPosition() + new Vector3(0.0f, height - 0.2f, 0.0f); } }
        }

		float m_damage;
		DamageType m_damageType;
		string m_attackerLOID;
		List<Target> m_damagedTargets								= new List<Target>();
		float m_chaingTime										= 0.0f;
		bool m_ended											= false;
		bool m_initialized										= false;

		//-------------------------------------------------------------
		void NetObject.IMessage.OnMessage(string message, object param) {
			// Rebuilds the chain from the LOIDs sent by the initiating instance; the first target
			// found sets this object's position.
			string[] loids		= param as string[];
			if (loids == null) {
				return;
			}
			foreach (string loid in loids) {
				Target ct		= AddTarget(loid);
				if (ct != null && m_damagedTargets.Count == 1) {
					transform.position = ct.target.GetPosition();
				}
			}
			m_initialized		= true;
		}

		//--------------------------------------------------------
		public void Init(string loid, SceneTarget target,
				float damage, DamageType damageType) {
			if (!target) {
				return;
			}
			m_attackerLOID		= loid;
			m_damage 			= damage;
			m_damageType		= damageType;
			Target ct			= AddTarget(target.loid);
			if (ct == null) {
				return;
			}

			// Candidates are searched within CHAIN_RADIUS of the first target, on the enemy and hp
			// layers.
			Collider[] colliders = Physics.OverlapSphere(ct.target.GetPosition(), CHAIN_RADIUS, Layers.ToMask(new[] {Layers.enemy, Layers.hp }));
			int available		= colliders.Length;
			// Visits colliders in random order. available is the count returned by
			// UnstableRemoveAt, and the loop stops at zero or when the chain is full.
			for (;available > 0;) {
				int i			= pellavel.math.Random.Default.Next(available);
				Collider c		= colliders[i];
				available		= colliders.UnstableRemoveAt(i, available);
				GameItemObject go = c.GetComponent<GameItemObject>();
				if (!go) {
					continue;
				}
				SceneTarget sc	= go.sceneTarget;
				if (!sc) {
					continue;
				}
				// A scene target joins the chain only once, even if several of its colliders are
				// found.
				if (!m_damagedTargets.Any(tt => tt.target == sc)) {
					AddTarget(go.loid);
                    if(m_damagedTargets.Count == MAX_CHAIN) {
						break;
                    }
				}
            }
			if (isCoop) {
				string[] loids	= m_damagedTargets.Select(delegate(Target t) { return t.target.loid; }).ToArray();
				SendNetMessage("targets", loids);
			}
			m_initialized		= true;
        }

		//--------------------------------------------------------
		void Update() {
			if (!m_initialized || m_ended) {
				return;
			}

			float dt					= GameTime.gameDeltaTime;
			m_chaingTime				+= dt;
			for (int i = 0; i < m_damagedTargets.Count; ++i) {
				Target t				= m_damagedTargets[i];
				// Target i is reached at i * _ChainDelay seconds; the list is ordered, so the
				// first unreached target ends the pass.
				if(m_chaingTime < i * _ChainDelay) {
					break;
                }
				if (t.processed) {
					continue;
				}
				t.processed				= true;
				if (!string.IsNullOrEmpty(m_attackerLOID)) {
					// Damage drops by a quarter of the base per link, so a base of 100 gives 100,
					// 75, 50 and 25.
					float damage		= m_damage - (m_damage / MAX_CHAIN) * i;
					QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams {
						target			= t.target.loid,
						damage			= damage,
						damageType		= m_damageType
					});
				}
				// Each link after the first spawns the effect at the previous aim point, facing
				// the next one and scaled along x by the gap length.
				if (i != 0) {
					Vector3 prevPos		= m_damagedTargets[i-1].lightingPos;
					Vector3 vector		= t.lightingPos - prevPos;
					float vectorLenght	= vector.magnitude;
					Quaternion rot		= Quaternion.LookRotation(vector / vectorLenght);
					var effect          = AutoEffect.Create(_ChainLighting, prevPos, rot);
					if (effect) {
						effect.transform.localScale = new Vector3(vectorLenght, 1.0f, 1.0f);
					}
					// Updating stops once the last link's effect has been spawned.
					if (i + 1 == m_damagedTargets.Count) {
						m_ended			= true;
					}
				}
			}
		}

		//--------------------------------------------------------
		Target AddTarget(string loid) {
			GameItemObject go			= GameItemObject.GetByLOID(loid);
			if (!go || !go.sceneTarget) {
				return null;
			}
			// Default height for an object with no solid collider; otherwise the top of its first
			// solid collider, measured from its scene position.
			float height				= 0.5f;
			foreach (Collider c in go.GetComponents<Collider>()) {
				if (!c.isTrigger) {
					height				= c.bounds.max.y - go.sceneTarget.GetPosition().y;
					break;
				}
			}
			Target ct					= new Target();
			ct.target					= go.sceneTarget;
			ct.height					= height;
			m_damagedTargets.Add(ct);
			return ct;
		}
    }
}
