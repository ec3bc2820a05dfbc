/*
 * Keeps a two-way link between owners and the resources they hold, so that each resource belongs
 * to at most one owner. _OneToMany answers which resources an owner has, and _ManyToOne answers
 * which owner a resource has. Every mutating method updates both under _Baton, which subclasses
 * also take. AddOrUpdate is the single path for linking and re-parenting, and SwitchOwners builds
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class OneToManyMap<TOwner, TResource>
    {
        protected object _Baton = new object();
        protected Dictionary<TOwner, HashSet<TResource>> _OneToMany = new Dictionary<TOwner, HashSet<TResource>>();
        Dictionary<TResource, TOwner> _ManyToOne = new Dictionary<TResource, TOwner>(); //This is for when a resource is removed or changes owners.

        public OneToManyMap()
        {

        }

        ///<summary>This can be used to add or re-parent resources. If a new owner is provided any resource will de-list from prior parent or a new entry will be created. 
        ///If the owner is non-null and the resource is reassigned the parent then the old listing will have that resource removed.
        ///</summary>
        public void AddOrUpdate(TOwner owner, TResource resource)
        {
            lock (_Baton)
            {
                if (!_OneToMany.ContainsKey(owner))
                {
                    _OneToMany.Add(owner, new HashSet<TResource>());
                }

                // The resource joins the new owner's set before the old link is checked. When the
                // owner is unchanged, the set Add does nothing and only the reverse entry is
                // rewritten.
                _OneToMany[owner].Add(resource);

                if (!_ManyToOne.TryGetValue(resource, out var oldOwner))
                {
                    _ManyToOne.Add(resource, owner);
                }
                else
                {
                    if (!oldOwner.Equals(owner))
                    {
                        // Moving r from A to B removes r from A's set, but A stays as a key even
                        // if its set is now empty.
                        _OneToMany[oldOwner].Remove(resource);
                    }

                    _ManyToOne[resource] = owner;
                }
            }
        }

        public void SwitchOwners(TOwner oldOwner, TOwner newOwner)
        {
            lock (_Baton)
            {
                if (_OneToMany.ContainsKey(oldOwner))
                {
                    // ToList takes a copy because each AddOrUpdate removes the resource from the
                    // old owner's set while it is being walked. The old owner stays as a key with
                    // an empty set.
                    foreach (var r in _OneToMany[oldOwner].ToList())
                    {
                        AddOrUpdate(newOwner, r);
                    }
                }
            }
        }

        public void RemoveByOwner(TOwner owner)
        {
            lock (_Baton)
            {
                if (!_OneToMany.ContainsKey(owner))
                {
                    return;
                }

                foreach (var r in this[owner])
                {
                    // Each resource loses its reverse entry, so ContainsResource stops reporting
                    // it.
                    _ManyToOne.Remove(r);
                }

                _OneToMany.Remove(owner);
            }
        }

        public void RemoveResource(TResource resource)
        {
            lock (_Baton)
            {
                if (!_ManyToOne.TryGetValue(resource, out var owner))
                {
                    return;
                }

                _OneToMany[owner].Remove(resource);
                _ManyToOne.Remove(resource);
            }
        }

        public void Clear()
        {
            lock (_Baton)
            {
                _OneToMany.Clear();
                _ManyToOne.Clear();
            }
        }

        public HashSet<TResource> this[TOwner owner]
        {
            get
            {
                lock (_Baton)
                {
                    // An unknown owner throws KeyNotFoundException. Callers get the stored set
                    // itself, so they see later changes to it.
                    return _OneToMany[owner];
                }
            }
        }

        public bool ContainsOwner(TOwner owner)
        {
            lock (_Baton)
            {
                return _OneToMany.ContainsKey(owner);
            }
        }

        public bool ContainsResource(TResource resource)
        {
            lock (_Baton)
            {
                return _ManyToOne.ContainsKey(resource);
            }
        }
    }
}
