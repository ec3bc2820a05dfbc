/*
 * Hands out integer IDs counting up from the constructor's first value, and reuses released IDs
 * oldest-released first before making new ones. Next, UnUse and Clear share one lock.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class IdGenerator
    {
        int _MaxInUse;
        readonly int _First;
        Queue<int> _ReUsable = new Queue<int>();
        object _Baton = new object();

        public IdGenerator(int first = 0)
        {
            _First = first;
            // Starting one below first makes the first Next return first; for example, first 5
            // gives 5, then 6.
            _MaxInUse = first - 1;
        }

        public int Next()
        {
            lock (_Baton)
            {
                if (_ReUsable.Count > 0)
                {
                    return _ReUsable.Dequeue();
                }

                return ++_MaxInUse;
            }
        }

        public void UnUse(int id)
        {
            lock (_Baton)
            {
                // IDs above the highest one issued so far throw, because they were never handed
                // out.
                if (id <= _MaxInUse)
                {
                    _ReUsable.Enqueue(id);
                }
                else
                {
                    throw new Exception("ID has not been used once yet.");
                }
            }
        }

        public void Clear()
        {
            lock (_Baton)
            {
                _MaxInUse = _First - 1;
                _ReUsable.Clear();
            }
        }
    }
}
