/*
 * Base behavior for objects that actors interact with. Interact registers one interaction per
 * actor, and only one at a time unless allowMultipleInteractions is set. An instant interaction
 * completes at once; a timed one is advanced by Update each frame, which sends progress in whole
 * percent and completes it when its time reaches the duration. Completion sends the object's drop
 * if it has one, notifies the actor, marks the object interacted and removes the interaction.
 * Subclasses change starting, updating, completing and availability.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using rpg.game;
using pellavel;
using pellavel.math;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable : Behavior, IInteractable, IUpdatable
	{
		[DataMember]
		public virtual bool interacted { get; protected set; }

		public override BehaviorType type { get { return BehaviorType.Interactable; } }
		public override bool changed { get { return base.changed || interacted; } }
		public virtual bool availableForInteraction { get { return true; } }

		public rpg.gameitem.Interactable interactable { get; private set; }
		public bool instant { get { return interactable.duration == 0; } }
		bool IUpdatable.needUpdate { get { return needUpdate; } }

		protected virtual bool needUpdate {
			get {
			  // Only timed interactions need per-frame updates; instant ones complete inside
			  // StartInteraction.
			  return !instant;
			}
		}

		protected class Interaction : IInteraction
		{
			public string actorID { get; private set; }
			public object param { get; private set; }
			public float interactionTime { get; set; }
			public float interactionProgress { get; set; }
			public float duration { get; set; }
			public object data { get; set; }
			/// <summary>
			/// Last whole percent sent to the actor, so a progress event goes out only when the
			/// percent rises; it starts at 0, so 0% is never sent.
			/// </summary>
			public int lastSentInteractionProgress;

			/// <summary>
			/// A parameter that is not a float reads as 0.
			/// </summary>
			public float paramAsFloat { get { return (param is float) ? (float)param : 0; } }

			public Interaction(string actorID, float duration, object param)
			{
				this.actorID = actorID;
				this.duration = duration;
				this.param = param;
			}
		}

		protected interface IInteraction
		{
			string actorID { get; }
			object param { get; }
			float interactionTime { get; }
			float interactionProgress { get; }
			float duration { get; set; }
			object data { get; set; }
			float paramAsFloat { get; }
		}

		List<Interaction> m_interactions = new List<Interaction>();

		protected bool onInteraction { get { return m_interactions.Count > 0; } }

		protected virtual bool allowMultipleInteractions { get { return false; } }

		protected override void OnInit(LocationObjectParams param)
		{
			base.OnInit(param);
			interactable = me.gameItem.asInteractable;
		}

		protected virtual void StartInteraction(IInteraction i)
		{
			// A duration of 0 or less completes right away, and completion removes the interaction
			// before Update can see it.
			if(i.duration <= 0) {
				CompleteInteraction(i);
			}
		}

		protected virtual void CompleteInteraction(IInteraction i)
		{
			if(!string.IsNullOrEmpty(drop)) {
				QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() {
					dropID = drop,
					position = me.transform.position
				});
			}
			QHEvents.SendM2A_Interacted(me.loid, i.actorID);
			interacted = true;
			// Removes by reference; an IInteraction that is not an Interaction casts to null and
			// nothing is removed.
			m_interactions.Remove(i as Interaction);
		}

		void IInteractable.Interact (string actorLOID, object param)
		{
			// A busy object refuses new actors unless multiple interactions are allowed, and tells
			// the actor it failed.
			if(onInteraction && !allowMultipleInteractions) {
				QHEvents.SendM2A_InteractionFailed(actorLOID, me.loid);
				return;
			}
			// A repeated Interact from an actor already interacting is ignored and sends nothing.
			if(GetInteraction(actorLOID) != null) return;
			QHEvents.SendM2A_OnInteraction(me.loid, actorLOID);
			// The duration comes from the item; subclasses may change it in StartInteraction.
			var i = new Interaction(actorLOID, interactable.duration, param);
			m_interactions.Add(i);
			StartInteraction(i);
		}

		void IInteractable.StopInteraction(string actorLOID)
		{
			if(!onInteraction) return;
			var i = GetInteraction(actorLOID);
			if(i == null) return;
			m_interactions.Remove(i);
			QHEvents.SendM2A_InteractionStopped(me.loid, actorLOID);
		}

		protected void AvailableForInteractionChanged()
		{
			// Subclasses call this whenever availableForInteraction may have changed, so actors
			// learn the new value.
			QHEvents.SendM2A_AvailableForInteraction(me.loid, availableForInteraction);
		}

		void IUpdatable.Update (float dt)
		{
			if(!onInteraction) return;
			// Walks backwards because CompleteInteraction removes the current entry inside the
			// loop.
			for(int i=m_interactions.Count-1;i>=0;--i) {
				var interaction = m_interactions[i];
				interaction.interactionTime += dt;
				// Progress is elapsed time over duration, clamped to 0..1; 0.3 s of 1.2 s gives
				// 0.25, which is sent as 25.
				interaction.interactionProgress = (interaction.interactionTime / interaction.duration).Clamp01();
				int prog = (int)(interaction.interactionProgress * 100);
				if(prog > interaction.lastSentInteractionProgress) {
					interaction.lastSentInteractionProgress = prog;
					QHEvents.SendM2A_InteractionProgress(me.loid, new QHEvents.InteractionProgressParams() {
						actorID = interaction.actorID,
						progress = (byte)prog
					});
				}
				OnUpdate(dt, interaction);
				// Completes once the time reaches or passes the duration, after OnUpdate has seen
				// this frame.
				if(!(interaction.interactionTime < interaction.duration)) CompleteInteraction(interaction);
			}
		}

		Interaction GetInteraction(string actorID)
		{
			foreach(var i in m_interactions) {
				if(i.actorID == actorID) return i;
			}
			return null;
		}

		protected virtual void OnUpdate(float dt, IInteraction i)
		{
		}
	}
}
