/*
 * Keeps the highest-scoring items, up to a fixed capacity, in a list sorted by descending score.
 * It tracks the lowest score held so that lower scores can be rejected cheaply once the list is
 * full.
 */
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Stores up to N items with the greatest scores, ordered by descending score
    /// </summary>
    public class ShortPriorityList<T>
    {
        private List<TupleStruct<int, T>> m_list;
        /// <summary>
        /// Score of the last entry; it is MaxValue while the list is empty, so the first Add takes
        /// the append path.
        /// </summary>
        private int m_minScore;
        private int m_capacity;
        private bool m_bAtCapacity;

        public ShortPriorityList(int capacity)
        {
            m_list = new List<TupleStruct<int, T>>(capacity);
            m_minScore = System.Int32.MaxValue;
            m_capacity = capacity;
            m_bAtCapacity = false;
        }

        public void Clear()
        {
            m_list.Clear();
            m_minScore = System.Int32.MaxValue;
            m_bAtCapacity = false;
        }

        /// <summary>
        /// Get direct underlying representation
        /// </summary>
        public List<TupleStruct<int, T>> ToList()
        {
            // This is the internal list itself, not a copy, and editing it bypasses the ordering
            // and minimum tracking.
            return m_list;
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public TupleStruct<int, T> this[int i]
        {
            get { return m_list[i]; }
        }

        public void Add(int score, T item)
        {
            if (m_bAtCapacity)
            {
                if (score < m_minScore)
                {
                    // silently discard item, its score is too low to put on the list
                    return;
                }
                else
                {
                    // Dropping the last entry first keeps Count at capacity. With capacity 3 and
                    // scores [9,5,2], adding 4 removes 2 and inserts to give [9,5,4], and the
                    // minimum becomes 4.
                    m_list.RemoveAt(m_capacity-1);
                    _InsertSorted(score, item);
                    m_minScore = m_list[m_capacity-1].Item1;
                    
                    return;
                }
            }
            else
            {
                // A score below every held score can be appended without breaking the order.
                // Otherwise the sorted insert runs, and the minimum stays valid because the new
                // score is not lower.
                if (score < m_minScore)
                {
                    m_list.Add(new TupleStruct<int, T>(score, item));
                    m_minScore = score;
                    if (m_list.Count >= m_capacity)
                    {
                        m_bAtCapacity = true;
                    }
                }
                else 
                {
                    _InsertSorted(score, item);
                }
            }
        }

        /// <summary>
        /// Insert new score and item by searching for spot in list
        /// </summary>
        /// <param name="score"></param>
        /// <param name="item"></param>
        void _InsertSorted(int score, T item)
        {
            int size = m_list.Count;
            int insertPos = 0;
            // Passing over equal scores places the new item after them, so ties keep arrival
            // order.
            while (insertPos < size && m_list[insertPos].Item1 >= score)
            {
                insertPos++;
            }
            m_list.Insert(insertPos, new TupleStruct<int, T>(score, item));
            if (size+1 >= m_capacity)
            {
                m_bAtCapacity = true;
            }
        }
    }
}
