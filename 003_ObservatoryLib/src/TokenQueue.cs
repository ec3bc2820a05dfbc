/*
 * Collects actions for a later batch, keeping only the most recent action per token: a newer
 * action with an equal token blanks the older entry's slot and takes the end position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class TokenQueue
    {
        List<Action> _Actions = new List<Action>();
        Dictionary<SyncActionToken, int> _Tokens = new Dictionary<SyncActionToken, int>();
        object _Baton = new object();
        public TokenQueue()
        { }

        /// <summary>
        /// A null token just appends. Example: A with token t, then B with no token, then C with t
        /// leaves [null, B, C].
        /// </summary>
        public void Enqueue(Action action, SyncActionToken token)
        {
            lock (_Baton)
            {
                _Actions.Add(action);
                if (token == null) return;
                if (_Tokens.ContainsKey(token))
                {
                    _Actions[_Tokens[token]] = null;
                    _Tokens[token] = _Actions.Count() - 1;
                }
                else
                {
                    _Tokens.Add(token, _Actions.Count() - 1);
                }
            }
        }

        /// <summary>
        /// Skips blanked slots, so the example above returns [B, C], then resets both the list and
        /// the token positions for the next batch.
        /// </summary>
        public List<Action> GetActionsAndClear()
        {
            lock(_Baton)
            {
                var ret = new List<Action>();
                for(int i = 0; i < _Actions.Count(); i++)
                    if(_Actions[i] != null)
                        ret.Add(_Actions[i]);
                _Actions.Clear();
                _Tokens.Clear();
                return ret;
            }
        }
    }
}
