using System.Collections.Generic;

namespace pellavel {

    // Picks an item at random, each with the weight of its probability.
    public class RandomItemGenerator<T> where T : class, IRandomItemGeneratorItem {
        private List<T> m_items = new List<T>();
        private float[] m_bounds = new float[0];
        private float m_total;

        public RandomItemGenerator() {}

        public RandomItemGenerator(IEnumerable<T> items) {
            m_items.AddRange(items);
            Recalculate();
        }

        public void Add(T item) {
            m_items.Add(item);
        }

        // Reads the items' probabilities again; call after adding items or when they change.
        public void Recalculate() {
            m_bounds = new float[m_items.Count];
            m_total = 0;
            for (int i = 0; i < m_items.Count; ++i) {
                float p = m_items[i].probability;
                if (p > 0)
                    m_total += p;
                m_bounds[i] = m_total;
            }
        }

        // null when there is no item with a probability above zero
        public T GetItem() {
            if (m_total <= 0)
                return null;
            float r = pellavel.math.Random.Default.Next(m_total);
            for (int i = 0; i < m_bounds.Length; ++i) {
                if (r < m_bounds[i])
                    return m_items[i];
            }
            for (int i = m_bounds.Length - 1; i >= 0; --i) {
                if (m_items[i].probability > 0)
                    return m_items[i];
            }
            return null;
        }
    }
}
