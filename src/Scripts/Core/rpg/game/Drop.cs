/*
 * Rolls loot for one drop table. First a table-wide chance is checked. Then the "always" rows are
 * added, and one weighted row is picked at random. The exclusion callback passed in sets the
 * weight of an item to zero while it is excluded, and because the generator is recalculated on
 * every roll, the current exclusion state is used each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pellavel;
using xlsdata;

namespace rpg.game
{
	public class Drop
	{
		public static float crystalDropMultiplier = 1.0f;

		class Item : pellavel.IRandomItemGeneratorItem
		{
			public string item;
			public int count;
			public int count2;
			private Func<string, bool>  isExcluded;
			public float probability;
			/// <summary>
			/// The generator reads its weights through this property, so an item that is currently
			/// excluded cannot be picked.
			/// </summary>
			float pellavel.IRandomItemGeneratorItem.probability
			{
				get
				{
					return isExcluded(item) ? 0 : probability;
				}
			}
			public Item(xlsdata.Drops.Params p, Func<string, bool> _isExcluded)
			{
				item = p.item;
				count = p.count;
				count2 = p.count2;
				probability = p.sub_prob;
				// Negative minimums become 0, and the maximum is raised to at least the minimum,
				// so the count range is never inverted.
				if (count < 0)
				{
					count = 0;
				}
				if (count2 < count)
				{
					count2 = count;
				}
				isExcluded = _isExcluded;
			}
		}

		public string[] allItems
		{
			get; private set;
		}

		private float m_probability = -1.0f;
		private RandomItemGenerator<Item> m_generator = new RandomItemGenerator<Item>();
		private List<Item> m_alwaysItems = new List<Item>();

		public Drop(Drops.Params[] p, Func<string, bool> isExcluded)
		{
			// The chance for the whole table comes from the first row, so the array needs at least
			// one element.
			m_probability = p[0].prob;
			List<string> items = new List<string>(p.Length);
			foreach (var drop in p)
			{
				// Rows with no item or with a count of 0 or less are skipped. Every row that is
				// kept is listed in allItems, so that DropManager can count down exclusions for
				// it.
				if (!string.IsNullOrEmpty(drop.item) && drop.count > 0)
				{
					var item = new Item(drop, isExcluded);
					if (drop.always > 0)
					{
						m_alwaysItems.Add(item);
					}
					else
					{
						m_generator.Add(item);
					}
					items.Add(drop.item);
				}
			}
			allItems = items.ToArray();
		}

		// Returns Dictionary<string, int> of item id and count, or null when nothing drops
		public Dictionary<string, int> GenerateDrop()
		{
			if (m_probability <= 0)
			{
				return null;
			}

			if (m_probability < pellavel.math.Random.Default.nextFloat)
			{
				return null;
			}

			m_generator.Recalculate();
			var item = m_generator.GetItem();

			if (item == null && m_alwaysItems.Count == 0)
			{
				return null;
			}

			var result = new Dictionary<string, int>();
			foreach (Item always in m_alwaysItems)
			{
				result[always.item] = GenerateDrop(always);
			}

			// If the picked item has the same id as an "always" item, its count replaces the one
			// set for the always item.
			if (item != null)
			{
				result[item.item] = GenerateDrop(item);
			}
			return result;
		}

		private int GenerateDrop(Item i)
		{
			int count = pellavel.math.Random.Default.Next(i.count, i.count2 + 1);
			// Crystal counts are scaled and then rounded at random. For example, 3 × 1.5 = 4.5
			// gives 4, plus 1 if a random float is at most the fraction 0.5, so the result is 4 or
			// 5.
			if (i.item.StartsWith("item_crystal_") && crystalDropMultiplier != 1.0f)
			{
				double scaledCount = count * crystalDropMultiplier;
				double wholeCount = Math.Floor(scaledCount);
				if (scaledCount - wholeCount >= pellavel.math.Random.Default.nextFloat)
				{
					wholeCount += 1.0;
				}
				count = (int)Math.Round(wholeCount);
			}
			return count;
		}
	}

}
