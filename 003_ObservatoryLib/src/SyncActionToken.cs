/*
 * A token whose identity is a fresh Guid per instance, so equality and hashing ignore Name; two
 * tokens with the same name stay distinct dictionary keys, as TokenQueue uses them.
 */
using System;

namespace ObservatoryLib
{
    public class SyncActionToken
    {
        public readonly Guid Id;
        public readonly string Name;
        public SyncActionToken(string name = null)
        {
            Id = System.Guid.NewGuid();
            Name = name;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SyncActionToken)) return false;
            return ((SyncActionToken)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
