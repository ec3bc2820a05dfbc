/*
 * Keeps a present value plus a back history and a forward history in two stacks, all under one
 * lock.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class PastFutureQueue<T>
    {
        Stack<T> _Past = new Stack<T>();
        Stack<T> _Future = new Stack<T>();
        T _Present;
        object _Baton = new object();

        public PastFutureQueue(T present)
        {
            _Present = present;
        }

        ///<summary>
        ///Will be Past
        ///</summary>
        public void PresentIs(T state)
        {
            lock (_Baton)
            {
                // Setting the same state again is ignored, so repeated calls do not fill the
                // history with copies.
                if (state.Equals(_Present))
                {
                    return;
                }

                _Past.Push(_Present);
                _Present = state;
                // A new state starts a fresh branch and drops the forward history. After A, B,
                // back to A, then C, moving forward stays at C.
                _Future.Clear();
            }
        }

        ///<summary>
        ///Conversely, Current will move to becoming the future.
        ///</summary>
        public T MoveBack()
        {
            lock (_Baton)
            {
                if (_Past.Count > 0)
                {
                    _Future.Push(_Present);
                    _Present = _Past.Pop();
                }

                // With no history left, the present is returned unchanged instead of throwing.
                return _Present;
            }
        }

        public T MoveForward()
        {
            lock (_Baton)
            {
                if (_Future.Count > 0)
                {
                    _Past.Push(_Present);
                    _Present = _Future.Pop();
                }

                return _Present;
            }
        }
    }
}
