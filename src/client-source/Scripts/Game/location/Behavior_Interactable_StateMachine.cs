/*
 * Interactable holding a named state, which starts from the initialState parameter and changes
 * through set-state events or SetState calls from subclasses. Each accepted change runs
 * OnSetState, stores the new state, clears the initial flag and announces the state. Subclasses
 * restrict which states are valid.
 */
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Interactable_StateMachine : Interactable
	{
		[DataMember] string sms;
		[DataMember] bool smis;

		public override BehaviorType type { get { return BehaviorType.iStateMachine; } }
		public override bool needSave { get { return base.needSave || inInitialState; } }
		public override bool changed { get { return base.changed || !inInitialState; } }
		public string state { get { return sms; } set { sms = value; } }
		public bool inInitialState { get { return smis; } set { smis = value; } }

		protected override void OnInit (LocationObjectParams param)
		{
			base.OnInit(param);
			// Without parameters, the loaded state and initial flag are kept as they are.
			if(param != null) {
				param.Get("initialState", out sms);
				inInitialState = true;
			}
			GameEvents.SubscribeForReceiver<Interactable_StateMachine>(me.loid, this, (me, e) => {
				var et = e.eventType;
				if(et == QHEventType.M2M_SMSetState) {
					if(me.IsValidState(e.asString)) me.SetState(e.asString);
				}
			});
		}

		protected override void OnDeinit ()
		{
			GameEvents.UnsubscribeReceiver(me.loid, this);
			base.OnDeinit();
		}

		protected void SetState(string newState)
		{
			// Setting the current state again does nothing and sends nothing.
			if(newState == state) return;
			// OnSetState runs before the state is stored, so overrides still see the old state.
			OnSetState(newState);
			state = newState;
			inInitialState = false;
			QHEvents.SendM2A_SMStateSet(me.loid, newState);
		}

		protected virtual bool IsValidState(string state)
		{
			return !string.IsNullOrEmpty(state);
		}

		protected virtual void OnSetState(string newState)
		{
		}
	}
}
