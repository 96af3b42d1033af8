/*
 * Turns drop ids into item rolls and keeps items from dropping again too soon. After an item with
 * exclusion data drops, it gets a counter. While the counter is above zero, IsExcluded removes the
 * item from every table that contains it. The counters are the only serialized state, and they
 * shared across all tables.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using pellavel;
using pellavel.math;
using xlsdata;

namespace rpg.game
{
	[DataContract]
	public class DropManager
	{
		[DataMember]
		Dictionary<string, int> m_exclusionCounters = new Dictionary<string, int>();
		// Key: item ID from DropItems.xlsx (Param.item)
		// Value: exclusion data
		Dictionary<string, xlsdata.DropItems.Params> m_exclusions = new Dictionary<string, xlsdata.DropItems.Params>();
		// Key: drop ID from Drops.xlsx (Params[].id)
		// Value: drop items
		Dictionary<string, Drop> m_drops = new Dictionary<string, Drop>();

		public bool enableExclusions
		{
			private get; set;
		}

		/// <summary>
		/// Only items with a positive next_drop get exclusion data. Tables are keyed by the id in
		/// their first row, and rows with an empty id are skipped.
		/// </summary>
		public void Init(xlsdata.DropItems.Params[] param, xlsdata.Drops.Params[][] drops)
		{
			enableExclusions = true;

			foreach (var item in param)
			{
				if (   !string.IsNullOrEmpty(item.item)
					&& item.next_drop > 0)
				{
					m_exclusions[item.item] = item;
				}
			}

			foreach (var drop in drops)
			{
				string id = drop[0].id;
				if (string.IsNullOrEmpty(id))
				{
					continue;
				}
				m_drops[id] = new Drop(drop, IsExcluded);
			}
		}

		// Returns dictionary where key is item id, and value is item count
		public Dictionary<string, int> Drop(string dropID)
		{
			Drop drop;
			if (!m_drops.TryGetValue(dropID, out drop))
			{
				return null;
			}

			var result = drop.GenerateDrop();
			if (result != null)
			{
				foreach (var item in result)
				{
					OnDropItem(item.Key);
				}
			}

			// Counters go down once for each roll of a table that lists the item, and this
			// includes the item that was just dropped. So an item whose counter was set to N + 1
			// is excluded for the next N such rolls.
			foreach (var item in drop.allItems)
			{
				int count;
				if (m_exclusionCounters.TryGetValue(item, out count))
				{
					if (count > 0)
					{
						--m_exclusionCounters[item];
					}
				}
			}
			return result;
		}

		private bool IsExcluded(string id)
		{
			if (!enableExclusions)
			{
				return false;
			}

			int count;
			m_exclusionCounters.TryGetValue(id, out count);
			return count > 0;
		}

		private void OnDropItem(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return;
			}

			xlsdata.DropItems.Params param;
			if (!m_exclusions.TryGetValue(id, out param))
			{
				return;
			}

			// The counter is drawn from next_drop and next_drop2, plus 1, to make up for the
			// decrement that happens in the same Drop call.
			m_exclusionCounters[id] = pellavel.math.Random.Default.Next(param.next_drop, param.next_drop2) + 1;
		}
	}

}
