/*
 * Treats a one-to-many map whose owners and resources share one type as a tree, where a node's
 * children are the resources it owns. It walks that tree recursively while holding the inherited
 * lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public class NTree<T>: OneToManyMap<T, T>
    {
        public void RemoveByOwnerRecursive(T owner)
        {
            lock (_Baton)
            {
                // The set holds owner and every node below it. Each one is removed both as a
                // parent entry and as a child entry, which also detaches the subtree from its own
                // parent.
                var toRemove = RecursiveChildren(owner);

                foreach (var t in toRemove)
                {
                    RemoveByOwner(t);
                    RemoveResource(t);
                }
            }
        }

        public HashSet<T> RecursiveChildren(T owner)
        {
            lock (_Baton)
            {
                if (ContainsOwner(owner))
                {
                    // Each owner adds itself to the union of its children's results; for example,
                    // A owning B and C, with B owning D, gives A, B, C and D.
                    return new HashSet<T>(this[owner].SelectMany(i => RecursiveChildren(i))) { owner };
                }
                else if (ContainsResource(owner))
                {
                    return new HashSet<T>(owner.Lone());
                }
                else
                {
                    return new HashSet<T>();
                }
            }
        }

        public IEnumerable<T> LeavesOnly(T owner, int depth = 0)
        {
            lock (_Baton)
            {
                if (depth > 1)
                {
                    OConsole.WriteLine("asdflkjnasdlkjn");
                }

                // Unlike RecursiveChildren, this leaves owners out and returns only nodes that own
                // nothing; an unknown node yields an empty array.
                if (ContainsOwner(owner))
                {
                    return this[owner].SelectMany(i => LeavesOnly(i, depth + 1));
                }
                else if (ContainsResource(owner))
                {
                    return owner.LoneArray();
                }
                else
                {
                    return new T[0];
                }
            }
        }
    }
}
