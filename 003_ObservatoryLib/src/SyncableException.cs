/*
 * Wraps an exception raised by a syncable together with that syncable and its captured stack text,
 * and renders all of it into one diagnostic string.
 */
using System;

namespace ObservatoryLib
{
    public class SyncableException : Exception
    {
        public ISyncable Syncable;
        public string SyncableStackTrace;

        public SyncableException(ISyncable syncable, Exception e, string syncStack) : base("Syncable exeption occurred", e)
        {
            Syncable            = syncable;
            SyncableStackTrace  = syncStack;
        }

        public override string ToString()
        {
            var msg = "SYNC EXCEPTION";
            var i = 0;
            // Walks the chain from this exception inward, numbering each level from 0, so this
            // wrapper is entry 0 and the wrapped exception is entry 1.
            for (Exception ex = this; ex != null; ex = ex.InnerException)
                msg += "INNER " + i++ + ": " + ex.Message + "|" + ex.StackTrace + "\n\r";

            msg += "|" + base.ToString();
            if ( Syncable != null )
            {
                // The syncable's type name and its ToString are each guarded, so that a throwing
                // ToString still leaves the rest of the report intact.
                try
                {
                    msg += "\n\r\n\r Syncable type: " + Syncable.GetType().FullName;
                }
                catch (Exception e)
                {
                    msg += "\n\r\n\r Could not obtain syncable type: " + e;
                }
                try
                {
                    msg += "\n\r\n\r" + Syncable.ToString();

                }
                catch (Exception e)
                {
                    msg += "\n\r\n\r Could not obtain syncable ToString(): " + e;
                }
                if (SyncableStackTrace != null)
                    msg += "\n\r\n\r Snycable stack-trace: " + SyncableStackTrace;
                else
                    msg += "\n\r\n\r Syncable stack-trace is unavailable.";
            }
            return msg + "ENDSYNC";
        }
    }
}
