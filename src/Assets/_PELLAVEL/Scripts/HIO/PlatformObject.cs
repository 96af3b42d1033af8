/*
 * Holds at most one platform item of the matching type. An item entering the trigger while dropped
 * or laying is taken over: it flies in a straight line to the landing point at a fixed speed, is
 * laid there, and only then is reported to the base trigger as entered. The item leaves the
 * platform when it exits the trigger or is taken. Leaving drops it if it is still controlled and
 * reports the exit. Colliders without a platform item go through the base trigger's forwarding.
 */
using rpg.game;
using pellavel;
using UnityEngine;

namespace rpg.gameobject
{
	public class PlatformObject : HIO_Trigger
	{
		[SerializeField] private Transform _LandingPoint;
		[SerializeField] private float _FlySpeed;
		[SerializeField] private HIO_PlatformItem.PlatformItemType _PlatformItemType;

		HIO_PlatformItem m_item;
		float m_flyTime;
		float m_flyDuration;
		Vector3 m_flyStartPos;
		ItemState m_itemState = ItemState.No;

		enum ItemState
		{
			No,
			Fly,
			Lay,
		}

		protected override void OnTriggerEnter(Collider c)
		{
			var p = c.GetComponent<HIO_PlatformItem>();
			if (p)
			{
				// Items of another type, and the item already held, are ignored.
				if (m_item == p || p.platformItemType != _PlatformItemType)
					return;
				
				// While an item is held, further matching items are ignored.
				if (!m_item)
				{
					if (p.state == HIO_CarriedItem.State.Dropped || p.state == HIO_CarriedItem.State.Laying)
						SetItem(p);
				}
			}
			else
				base.OnTriggerEnter(c);
		}

		void OnTriggerStay(Collider c)
		{
			// Catches an item that becomes Dropped while already inside, since its enter fired
			// earlier. Only Dropped is accepted here, not Laying.
			if (!m_item)
			{
				var p = c.GetComponent<HIO_PlatformItem>();
				if (p)
				{
					if (p.state == HIO_CarriedItem.State.Dropped && p.platformItemType == _PlatformItemType)
						SetItem(p);
				}
			}
		}

		protected override void OnTriggerExit(Collider c)
		{
			var p = c.GetComponent<HIO_PlatformItem>();
			if (p)
			{
				if (p == m_item)
					ExitPlatform();
			}
			else
				base.OnTriggerExit(c);
		}

		void SetItem(HIO_PlatformItem item)
		{
			m_item = item;
			m_flyStartPos = m_item.transform.position;
			m_flyTime = 0f;
			// Example: 3 units away at speed 6 gives 0.5 s. Below 0.1 s the item snaps straight to
			// the landing point.
			m_flyDuration = (m_flyStartPos - _LandingPoint.position).magnitude/_FlySpeed;
			if (m_flyDuration < 0.1f)
				SetLay();
			else
			{
				m_item.OnControlled();
				m_itemState = ItemState.Fly;
			}
		}

		void Update()
		{
			if (!m_item)
				return;

			// Taking the item releases the platform at once, even mid-flight.
			if (m_item.state == HIO_CarriedItem.State.Taken)
			{
				ExitPlatform();
				return;
			}
			switch (m_itemState)
			{
				case ItemState.Fly:
					{
						m_flyTime += GameTime.gameDeltaTime;
						if (m_flyTime < m_flyDuration)
						{
							// The fraction of the flight elapsed, from 0 to below 1, moves the
							// item along the line from the start to the landing point.
							var lerp = m_flyTime/m_flyDuration;
							var newPos = Vector3.Lerp(m_flyStartPos, _LandingPoint.position, lerp);
							m_item.transform.position = newPos;
						}
						else
						{
							SetLay();
						}
						break;
					}
			}
		}

		void ExitPlatform()
		{
			m_item.EnablePlatformEffect(false);
			// An item still under platform control at exit is dropped with zero velocity.
			if (m_item.state == HIO_CarriedItem.State.Controlled)
				m_item.OnDrop(Vector3.zero);
			// Reports the exit to the base trigger, pairing the enter that SetLay reported.
			base.OnTriggerExit(m_item.GetComponent<Collider>());
			m_item = null;
		}

		void SetLay()
		{
			m_item.transform.position = _LandingPoint.position;
			m_item.EnablePlatformEffect(true);
			// An item that was already laying skips the lay call and the sound.
			if (m_item.state != HIO_CarriedItem.State.Laying)
			{
				m_item.OnLay();
				m_item.PlayOnPlatformSound();
			}
			// The base enter is reported only here, after landing, not when the item first touches
			// the trigger.
			base.OnTriggerEnter(m_item.GetComponent<Collider>());
			m_itemState = ItemState.Lay;
		}
	}
}
