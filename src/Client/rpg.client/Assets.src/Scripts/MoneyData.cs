/*
 * Holds non-negative amounts per currency type in a dictionary that always has an entry for every
 * Type value, including Count and None. Set clamps negatives to zero, so the +, - and * operators,
 * which build Money through Set, never produce negatives, while Money.Add can store negatives and
 * logs an error. Price is separate: it merges item-id amounts and scales them by a static
 * multiplier, rounded up, whenever they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rpg.gameitem;
using pellavel;
using pellavel.store;

namespace rpg
{
    public class MoneyData
    {
        public enum Type
        {
            Coins	=	0,
            HC		=	1,
            Wood	=	2,
            Stone   =   3,
            Count   =   4,
            None
        }

        #region statics and constructors

        /// <summary>
        /// Shared instance with every amount zero.
        /// </summary>
        public static readonly MoneyData ZERO = new MoneyData();

        protected Dictionary<Type, int> m_money = new Dictionary<Type, int>((int)Type.Count);

        /// <summary>
        /// Copies the dictionary, so the new instance shares no state with the source.
        /// </summary>
        private MoneyData(Dictionary<Type, int> m)
        {
            m_money = new Dictionary<Type, int>(m);
        }

        public MoneyData()
        {
            Reset();
        }

        public MoneyData(Type type, int amount)
        {
            Reset();
            Set(type, amount);
        }

        /// <summary>
        /// HC stays zero in this constructor.
        /// </summary>
        public MoneyData(int coins, int wood, int stone)
        {
            Reset();
            Set(Type.Coins, coins);
            Set(Type.Wood, wood);
            Set(Type.Stone, stone);
        }

        #endregion

        #region properties and set/get-methods

        public int coins        { get { return m_money[Type.Coins]; } }
        public int hc           { get { return m_money[Type.HC]; } }
        public int wood         { get { return m_money[Type.Wood]; } }
        public int stone        { get { return m_money[Type.Stone]; } }

        /// <summary>
        /// Returns 0 for a type with no entry.
        /// </summary>
        public int Get(Type type)
        {
            int val;
            if (!m_money.TryGetValue(type, out val))
                return 0;
            return val;
        }

        #endregion

        /// <summary>
        /// True when every amount in m is at or below this instance's amount of the same type; for
        /// example, 100 coins against 150 required gives false.
        /// </summary>
        public bool Enough(MoneyData m)
        {
            foreach (var pair in m.m_money)
                if (pair.Value > m_money[pair.Key])
                    return false;

            return true;
        }

        public bool Insufficient(MoneyData m)
        {
            return !Enough(m);
        }

        /// <summary>
        /// Covers every Type value, so both operands need every key, which Reset guarantees.
        /// </summary>
        public static Money operator + (MoneyData m1, MoneyData m2)
        {
            Money m = new Money();
            foreach (Type type in Enum.GetValues(typeof(Type)))
                m.Set(type, m1.m_money[type] + m2.m_money[type]);

            return m;
        }

        /// <summary>
        /// Shortfalls clamp to zero through Set: 30 coins minus 50 gives 0 rather than -20.
        /// </summary>
        public static Money operator - (MoneyData m1, MoneyData m2)
        {
            Money m = new Money();
            foreach (Type type in Enum.GetValues(typeof(Type)))
                m.Set(type, m1.m_money[type] - m2.m_money[type]);

            return m;
        }

        /// <summary>
        /// A negative factor yields zeros because Set clamps each product.
        /// </summary>
        public static Money operator * (MoneyData md, int v)
        {
            Money m = new Money();
            foreach (var pair in md.m_money)
                m.Set(pair.Key, pair.Value * v);

            return m;
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise every entry of m1 is compared with
        /// the same key in m2.
        /// </summary>
        public static bool operator == (MoneyData m1, MoneyData m2)
        {
            if ((object)m1 == null || (object)m2 == null)
                return (object)m1 == null && (object)m2 == null;

            foreach (var pair in m1.m_money)
                if (pair.Value != m2.m_money[pair.Key])
                    return false;

            return true;
        }

        public static bool operator != (MoneyData m1, MoneyData m2)
        {
            if ((object)m1 == null || (object)m2 == null)
                return (object)m1 != null || (object)m2 != null;

            foreach (var pair in m1.m_money)
                if (pair.Value != m2.m_money[pair.Key])
                    return true;

            return false;
        }

        /// <summary>
        /// Tests for a non-null reference through the overloaded != operator.
        /// </summary>
        public static implicit operator bool(MoneyData m)   { return m != null; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            MoneyData money = obj as MoneyData;
            if (money == null)
                return false;

            return (this == money);
        }

        /// <summary>
        /// Sums the amounts, so equal instances hash alike, and different mixes with the same total
        /// collide.
        /// </summary>
        public override int GetHashCode()
        {
            int res = 0;
            foreach (var pair in m_money)
                res += pair.Value;

            return res;
        }

        /// <summary>
        /// Adds an entry for every enum value, which is why the indexers elsewhere never miss.
        /// </summary>
        private void Reset()
        {
            m_money.Clear();
            foreach (Type type in Enum.GetValues(typeof(Type)))
                m_money.Add(type, 0);
        }

        protected void Set(Type t, int amount)
        {
            if (amount < 0)
                amount = 0;
            
            m_money[t] = amount;
        }
    }

    /// <summary>
    /// Unlike Set, Add does not clamp; a negative result is logged and still stored.
    /// </summary>
    public class Money : MoneyData
    {
        public void Add(Type t, int amount)
        {
            int am = m_money[t] + amount;
            if (am < 0)
            {
                LOG.Error("negative resource amount detected");
            }
            m_money[t] = am;
        }

        /// <summary>
        /// Casting to MoneyData reuses the base null check.
        /// </summary>
        public static implicit operator bool(Money m)   { return (MoneyData)m != null; }
    }

    public class Price : pellavel.store.IStorePrice
    {
        /// <summary>
        /// Static and read at access time, so a change rescales every outstanding ItemPrice.
        /// </summary>
        public static float priceMultiplier = 1f;

        #region private class prefs

        private class ItemPrice : pellavel.store.IItemPrice
        {
            private int _amount;

            public ItemPrice(string itemID, int amount)
            {
                this.itemID = itemID;
                _amount = amount;
            }

            public string itemID { get; private set; }

            /// <summary>
            /// Scaled and rounded up: 10 at a multiplier of 1.15 gives 11.5, then 12.
            /// </summary>
            public int amount
            {
                get
                {
                    return (int)Math.Ceiling(_amount*priceMultiplier);
                }
            }

            public int notScaledAmount { get { return _amount; } }

            /// <summary>
            /// Non-positive amounts are ignored.
            /// </summary>
            public void Add(int amount)
            {
                if (amount > 0)
                    _amount += amount;
            }
        }

        private List<ItemPrice> m_prices = new List<ItemPrice>();

        #endregion

        #region IStorePrice implementation

        private ItemPrice[] m_pricesArray;
        /// <summary>
        /// The cached array holds the same ItemPrice objects, so merged amounts show without a
        /// rebuild; only a new entry clears it.
        /// </summary>
        public pellavel.store.IItemPrice[] prices
        {
            get
            {
                if (m_pricesArray == null)
                    m_pricesArray = m_prices.ToArray();

                return m_pricesArray;
            }
        }

        public int priceCount { get { return m_prices.Count; } }

        #endregion

        /// <summary>
        /// Skips empty ids and non-positive amounts, and adds to an existing entry with the same id
        /// instead of creating a duplicate.
        /// </summary>
        public void AddPrice(string itemID, int amount)
        {
            if (string.IsNullOrEmpty(itemID) || amount <= 0)
                return;

            var p = m_prices.FirstOrDefault((pp) => pp.itemID == itemID);
            if (p != null)
                p.Add(amount);
            else
            {
                m_prices.Add(new ItemPrice(itemID, amount));
                m_pricesArray = null;
            }
        }

        /// <summary>
        /// Unscaled amounts are combined so the multiplier is applied once, when read, not twice.
        /// </summary>
        public static Price operator + (Price p1, Price p2)
        {
            Price price = new Price();

            p1.m_prices.ForEach(p => price.AddPrice(p.itemID, p.notScaledAmount));
            p2.m_prices.ForEach(p => price.AddPrice(p.itemID, p.notScaledAmount));

            return price;
        }
    }

}
