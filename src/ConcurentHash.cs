/*
 * A set that funnels every add, remove, clear and query through one lock object around an inner
 * HashSet. It keeps its own element count, which changes only when the set actually changes. The
 * Safe-prefixed LINQ helpers hold the same lock while they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiteRia
{
    public class ConcurentHash<T> : IEnumerable<T> where T : IComparable<T>
    {
        private int m_count;
        private HashSet<T> m_hash;
        /// <summary>
        /// Guards both m_hash and m_count, so the two always change together.
        /// </summary>
        private object m_mutex;

        public ConcurentHash()
        {
            m_mutex = new object();
            m_hash = new HashSet<T>();
            m_count = 0;
        }

        public int Count { get { return m_count; } private set { } }

        /// <summary>
        /// Count goes up only when HashSet.Add reports a new element. Adding a duplicate returns
        /// false and leaves Count unchanged.
        /// </summary>
        public bool Add(T _val)
        {
            bool AddedSucces;
            lock (m_mutex)
            {
                AddedSucces = m_hash.Add(_val);
                if (AddedSucces)
                    ++m_count;
            }
            return AddedSucces;
        }

        /// <summary>
        /// Removing a value that is not present returns false and leaves Count unchanged.
        /// </summary>
        public bool Remove(T _val)
        {
            bool RemovedSucces;
            lock (m_mutex)
            {
                RemovedSucces = m_hash.Remove(_val);

                if (RemovedSucces)
                    --m_count;
            }
            return RemovedSucces;
        }

        public bool Contains(T _val)
        {
            bool Success;
            lock (m_mutex)
            {
                Success = m_hash.Contains(_val);
            }
            return Success;
        }

        /// <summary>
        /// Resets the set and the count under one lock, so no reader sees them disagree.
        /// </summary>
        public void Clear()
        {
            lock (m_mutex)
            {
                m_hash.Clear();
                m_count = 0;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_hash.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_hash.GetEnumerator();
        }

        public bool SafeAny(Func<T, bool> _predicate)
        {
            bool Result;
            lock (m_mutex)
            {
                Result = m_hash.Any(_predicate);
            }
            return Result;
        }

        public bool SafeAny()
        {
            bool Result;
            lock (m_mutex)
            {
                Result = m_hash.Any();
            }
            return Result;
        }

        /// <summary>
        /// Returns default(T) when nothing matches, for example null for reference types or 0 for
        /// int.
        /// </summary>
        public T SafeFirstOrDefault(Func<T, bool> _predicate)
        {
            T Result;
            lock (m_mutex)
            {
                Result = m_hash.FirstOrDefault(_predicate);
            }
            return Result;
        }

        public IEnumerable<T> SafeWhere(Func<T, bool> _predicate)
        {
            IEnumerable<T> Result;

            lock (m_mutex)
            {
                // ToList runs the filter while the lock is held. Without it, the deferred Where
                // query would run later, outside the lock, when the caller enumerates it.
                Result = m_hash.Where(_predicate).ToList();
            }
            return Result;
        }
    }
}
