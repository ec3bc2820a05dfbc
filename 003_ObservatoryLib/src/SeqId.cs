/*
 * Identifiers and bookkeeping for colour-based click picking. SeqId and Name are Guid-backed keys
 * with field-by-field equality. PickId turns a Name into an integer index and an RGB colour and
 * back, and PickIdMapping is the process-wide, locked table that hands out those indices.
 * PickNameSequence holds one object's manual and automatic names and reports changes to a
 * listener, and PickIdTreeMapping maps names and sequences to their items. A sequence registers a
 * name globally and notifies its listener while holding its own lock, so the sequence lock is
 * taken before the tree mapping's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Equality and hash use the sixteen Guid bytes copied into fields at construction, not Value,
    /// so assigning Value later changes neither.
    /// </summary>
    public class SeqId
    {
        public Guid Value;
        private int _HashCode;

        private int _a;
        private short _b; private short _c; private byte _d;
        private byte _e; private byte _f; private byte _g; private byte _h;
        private byte _i; private byte _j; private byte _k;

        public SeqId(Guid g)
        {
            Value = g;
            byte[] bytes = g.ToByteArray();

            // Rebuilds the Guid's first field from its little-endian bytes 0–3; _b and _c do the
            // same for bytes 4–5 and 6–7, and the other eight bytes are kept one by one.
            _a = bytes[3] << 24 | bytes[2] << 16 |
                 bytes[1] <<  8 | bytes[0];
            _b = (short)(bytes[5] << 8 | bytes[4]);
            _c = (short)(bytes[7] << 8 | bytes[6]);

            _d = bytes[ 8];
            _e = bytes[ 9];
            _f = bytes[10];
            _g = bytes[11];
            _h = bytes[12];
            _i = bytes[13];
            _j = bytes[14];
            _k = bytes[15];

            _HashCode = CalcHashCode();
        }

        /// <summary>
        /// Mixes bytes 0–7, 10 and 15. The ushort cast stops a negative _c from sign-extending into
        /// the high half that _b fills. Equal SeqIds share every field, so they always get the same
        /// hash.
        /// </summary>
        private int CalcHashCode()
        {
            return
                _a ^ (_b << 16 | (ushort)_c) ^
                     (_f << 24 |       _k) ;
        }

        public static SeqId NewSeqId()
        {
            return new SeqId(Guid.NewGuid());
        }

        public override int GetHashCode()
        {
            return _HashCode;
        }

        public override bool Equals(object o)
        {
            // A null or non-SeqId argument is never equal; otherwise all eleven fields, covering
            // all sixteen bytes, must match.
            if (o == null || !(o is SeqId s))
                return false;

            if (s._a != _a) { return false; }
            if (s._b != _b) { return false; }
            if (s._c != _c) { return false; }
            if (s._d != _d) { return false; }
            if (s._e != _e) { return false; }
            if (s._f != _f) { return false; }
            if (s._g != _g) { return false; }
            if (s._h != _h) { return false; }
            if (s._i != _i) { return false; }
            if (s._j != _j) { return false; }
            if (s._k != _k) { return false; }
            return true;
        }

        /// <summary>
        /// Casting to object compares references, so the null checks do not call this operator
        /// again; two nulls are equal, and null against non-null is not.
        /// </summary>
        public static bool operator ==(SeqId a, SeqId b)
        {
            if ((object)a == null)
                return (object)b == null ? true : false;

            return a.Equals(b);
        }

        public static bool operator !=(SeqId a, SeqId b)
        {
            if ((object)a == null)
                return (object)b == null ? false : true;

            return !a.Equals(b);
        }
    }

    /// <summary>
    /// Uses the same byte layout, hash and equality rules as SeqId, and prints as its Guid.
    /// </summary>
    public class Name
    {
        public Guid Value;
        private int _HashCode;

        private int _a;
        private short _b; private short _c; private byte _d;
        private byte _e; private byte _f; private byte _g; private byte _h;
        private byte _i; private byte _j; private byte _k;

        public Name(Guid g)
        {
            Value = g;
            byte[] bytes = g.ToByteArray();

            _a = bytes[3] << 24 | bytes[2] << 16 |
                 bytes[1] << 8 | bytes[0];
            _b = (short)(bytes[5] << 8 | bytes[4]);
            _c = (short)(bytes[7] << 8 | bytes[6]);

            _d = bytes[8];
            _e = bytes[9];
            _f = bytes[10];
            _g = bytes[11];
            _h = bytes[12];
            _i = bytes[13];
            _j = bytes[14];
            _k = bytes[15];

            _HashCode = CalcHashCode();
        }

        private int CalcHashCode()
        {
            return
                _a ^ (_b << 16 | (ushort)_c) ^
                     (_f << 24 | _k);
        }

        public static Name NewName()
        {
            return new Name(Guid.NewGuid());
        }

        public override int GetHashCode()
        {
            return _HashCode;
        }

        public override bool Equals(object o)
        {
            if (o == null || !(o is Name s))
                return false;

            if (s._a != _a) { return false; }
            if (s._b != _b) { return false; }
            if (s._c != _c) { return false; }
            if (s._d != _d) { return false; }
            if (s._e != _e) { return false; }
            if (s._f != _f) { return false; }
            if (s._g != _g) { return false; }
            if (s._h != _h) { return false; }
            if (s._i != _i) { return false; }
            if (s._j != _j) { return false; }
            if (s._k != _k) { return false; }
            return true;
        }

        public static bool operator ==(Name a, Name b)
        {
            if ((object)a == null)
                return (object)b == null ? true : false;

            return a.Equals(b);
        }

        public static bool operator !=(Name a, Name b)
        {
            if ((object)a == null)
                return (object)b == null ? false : true;

            return !a.Equals(b);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    /// <summary>
    /// Each Name is given an index below MissIndex, and that index encodes an RGB colour with red
    /// as the low byte for rendering; reading a pixel colour back gives the index and from it the
    /// Name.
    /// </summary>
    public sealed class PickId
    {
        /// <summary>
        /// Color ID = 0x000000
        /// </summary>
        public static readonly Name UnNamedName = new Name(new Guid());
        /// <summary>
        /// Color ID = 0xFFFFFF
        /// </summary>
        public static readonly Name MissName = new Name(new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff"));
        /// <summary>
        /// Id = 0
        /// </summary>
        public const int UnNamedIndex = 0;
        /// <summary>
        /// Id = 0x00FFFFFF
        /// </summary>
        public const int MissIndex = 16777215;

        /// <summary>
        /// These must stay below the Name fields above, because static initialisers run in text
        /// order and the constructor falls back to UnNamedName for a null name.
        /// </summary>
        private static PickId _UnNamed = new PickId(UnNamedIndex, UnNamedName);
        private static PickId _Miss = new PickId(MissIndex, MissName);

        public readonly int Id;
        public readonly Name Name;
        public readonly Color Color;

        /// <summary>
        /// Gets the index from PickIdMapping, which creates one for a Name it has not seen; a null
        /// name maps to index 0.
        /// </summary>
        public PickId(Name name) : this(PickIdMapping.GetOrCreateIndex(name), name)
        {
        }

        private PickId(int id, Name name)
        {
            Id = id;
            Name = name != null ? name : UnNamedName;
            Color = IndexToColor(id);
        }

        public static Name UnNamedIfNull(Name name)
        {
            return name != null ? name : UnNamedName;
        }

        public static PickId UnNamed { get => _UnNamed; }

        public static PickId Miss { get => _Miss; }

        /// <summary>
        /// Decodes the colour to an index and looks up its Name; an index with no entry keeps its
        /// decoded Id but gets MissName, and a warning is logged.
        /// </summary>
        public static PickId IdentifyColor(Color color)
        {
            int index = ColorToIndex(color);
            return new PickId(
                index, 
                PickIdMapping.TryGetName(index));
        }

        /// <summary>
        /// Splits the index into base-256 digits: for example, 300 gives r = 44, g = 1, b = 0, and
        /// MissIndex gives (255, 255, 255).
        /// </summary>
        private static Color IndexToColor(int id)
        {
            int r = (id % 256);
            int g = (id / 256) % 256;
            int b = (id / 256 / 256) % 256;
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Inverse of IndexToColor: (44, 1, 0) gives 44 + 256 × 1 = 300. Alpha is ignored.
        /// </summary>
        private static int ColorToIndex(Color color)
        {
            return (int)color.R + 256 * color.G + 256 * 256 * color.B;
        }

        /// <summary>
        /// Equality and hash use only Id, so two PickIds with the same index are equal whatever
        /// their Name.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PickId;
            if (other == null)
                return false;

            return other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id;
        }
    }

    public static class PickIdMapping
    {
        /// <summary>
        /// One static lock guards both the index map and the generator for every caller in the
        /// process.
        /// </summary>
        static object _Baton = new object();

        // There is a guard clause to assure color id = (0,0,0) does not occur
        // Therefore a datastructure named TakenIds, that checked for repeated
        // generated Ids, was deemed superfluous
        static UniqueDictionary<int, Name> IndexNameMap = new UniqueDictionary<int, Name>();
        static IdGenerator _Generator = new IdGenerator(1);

        /// <summary>
        /// Null becomes UnNamedName. The two reserved Names get their fixed indices without
        /// entering the map, and a Name already in the map gets its existing index. Any other Name
        /// takes the next generator value, which must stay below MissIndex so it never collides
        /// with the miss colour.
        /// </summary>
        public static int GetOrCreateIndex(Name nameNull)
        {
            lock (_Baton)
            {
                Name name = nameNull != null ? nameNull : PickId.UnNamedName;

                if (name == PickId.UnNamedName) return PickId.UnNamedIndex;
                if (name == PickId.MissName) return PickId.MissIndex;

                if (IndexNameMap.ContainsValue(name))
                    return IndexNameMap.Key(name);

                int index = _Generator.Next();
                if (index >= PickId.MissIndex)
                    // This error actually arises when SequenceId starts
                    // to repeatedly register the same name
                    throw new Exception("Ran out of integer IDs for unique identification in click picking.");

                IndexNameMap.Add(index, name);
                return index;
            }
        }

        /// <summary>
        /// Reverse of GetOrCreateIndex: reserved indices return their reserved Names, and an index
        /// not in the map logs a warning and returns MissName.
        /// </summary>
        public static Name TryGetName(int index)
        {
            lock (_Baton)
            {
                if (index == PickId.UnNamedIndex) return PickId.UnNamedName;
                if (index == PickId.MissIndex) return PickId.MissName;

                if (!IndexNameMap.ContainsKey(index))
                {
                    OConsole.WriteLine("WARNING: Cannot get name for unknown Pick Index");
                    return PickId.MissName;
                }
                return IndexNameMap.Value(index);
            }
        }

        /// <summary>
        /// Removes a Name's index from the map and hands the index back to the generator. Reserved
        /// Names are ignored. For an unknown Name, configuration decides whether to throw or to
        /// print a warning; if it does not throw, the call returns with nothing changed.
        /// </summary>
        public static void UnUse(Name name)
        {
            lock (_Baton)
            {
                if (name == PickId.UnNamedName || name == PickId.MissName)
                    return;

                if (!IndexNameMap.ContainsValue(name))
                {
                    bool throws = Config.Get().ThrowOnUnUseUnrecognizedGuid(),
                         warn = !Config.Get().SuppressUnrecognizedGuidWarning();

                    string msg = "This likely occurred because the same Name was " +
                        " used in multiple synchronization contexts (i.e. multiple visualizations)."; 

                    if (throws)
                        throw new Exception("Cannot un-use unrecognized Name: " + name + ". " + msg);

                    if(warn)
                        OConsole.WriteLine("WARNING: You are un-using a Name (" +
                            name + "), even though this Name has never been used. " +
                            msg +
                            " Suppress this warning by adding ObsConfig.txt flag: 'SuppressUnrecognizedGuidWarning, true'");

                    return;
                }

                int index = IndexNameMap.Key(name);
                IndexNameMap.Remove(index);
                _Generator.UnUse(index);
            }
        }
    }

    /// <summary>
    /// Maps each registered sequence to its item and each name in use to the item that owns it, so
    /// a picked Name can be traced back to its item. PickNameSequence keeps it up to date through
    /// the listener calls below.
    /// </summary>
    public class PickIdTreeMapping<T> : IPickSequenceListener<T>
        where T : class
    {
        Dictionary<Name, T> _PickNameToSyncable = new Dictionary<Name, T>();
        Dictionary<SeqId, T> _SequenceToSyncable = new Dictionary<SeqId, T>();

        object _Baton = new object();

        /// <summary>
        /// Returns null for a name that no item owns.
        /// </summary>
        public T ActivatedItem(Name pickName)
        {
            lock (_Baton)
            {
                if (!_PickNameToSyncable.ContainsKey(pickName))
                    return default(T);

                return _PickNameToSyncable[pickName];
            }
        }

        /// <summary>
        /// The sequence must already be registered through RegisterSequenceToItem, or the
        /// dictionary lookup throws. A name may be reported again for the same item, but !=
        /// compares references here, so a name already owned by a different item throws.
        /// </summary>
        public void NewNameInUse(SeqId sequence, Name name)
        {
            lock (_Baton)
            {
                T item = _SequenceToSyncable[sequence];

                if (_PickNameToSyncable.ContainsKey(name))
                {
                    // This can be legal because two co-domain positions can
                    // use the same co-domain spec drawable
                    if (_PickNameToSyncable[name] != _SequenceToSyncable[sequence])
                        throw new Exception("Attempted to use the same PickId (" + name + ") in more than 1 syncable.");
                }
                else 
                {
                    if (name == InteractionManager.SPECIAL_NAME)
                        Shorthand.W("Assigning name + " + name + " to syncable " + item.GetType().FullName);
                    _PickNameToSyncable.Add(name, item);
                }
            }
        }

        public void NameUnUsed(SeqId sequence, Name name)
        {
            lock (_Baton)
            {
                if(name == InteractionManager.SPECIAL_NAME)
                    Shorthand.W("UNUSING + " + name + " !!!");
                // Removing a name that is not present does nothing.
                _PickNameToSyncable.Remove(name);
            }
        }

        /// <summary>
        /// Called from SetListener with every name the sequence already holds; Dictionary.Add
        /// throws if any of them already has an owner, even the same item.
        /// </summary>
        public void SequenceInUse(SeqId sequence, Name[] existingIds)
        {
            lock (_Baton)
            {
                T item = _SequenceToSyncable[sequence];
                foreach (var name in existingIds)
                {
                    if (name == InteractionManager.SPECIAL_NAME)
                        Shorthand.W("Assigning name + " + name + " to syncable " + item.GetType().FullName);
                    _PickNameToSyncable.Add(name, item);
                }
            }
        }

        public void SequenceUnUsed(PickNameSequence sequence)
        {
            // Read before the lock is taken, as AllNames takes the sequence's own lock.
            var names = sequence.AllNames();
            lock (_Baton)
            {
                _SequenceToSyncable.Remove(sequence.SequenceId);

                foreach (var name in names)
                {
                    if (name == InteractionManager.SPECIAL_NAME)
                        Shorthand.W("UNUSING + " + name + " !!!");
                    _PickNameToSyncable.Remove(name);
                }
            }
        }

        /// <summary>
        /// Registers the item under the sequence's id; a second registration for the same id is
        /// logged, and then Add throws. SetListener runs after the lock is released, because it
        /// takes the sequence's lock and calls back into SequenceInUse, which would otherwise take
        /// the two locks in the opposite order from AddManual and Auto.
        /// </summary>
        public void RegisterSequenceToItem(T item, PickNameSequence sequence)
        {
            lock (_Baton)
            {
                if (_SequenceToSyncable.ContainsKey(sequence.SequenceId))
                {
                    OConsole.WriteLine("about to crash...sdfvsdfv");
                }

                _SequenceToSyncable.Add(sequence.SequenceId, item);
            }
            sequence.SetListener(this);
        }
    }

    /// <summary>
    /// Holds the names of one object: manual ones added by the caller, and automatic ones drawn
    /// from a NameGenerator by index. Every change goes through PickIdMapping and, once SetListener
    /// has run, is reported to the listener while this object's lock is held.
    /// </summary>
    public class PickNameSequence
    {
        public readonly SeqId SequenceId = SeqId.NewSeqId();

        IPickSequenceListener _Listener;

        private object _Baton = new object();

        private HashSet<Name> _Manual = new HashSet<Name>();
        private NameGenerator _Auto = new NameGenerator();

        /// <summary>
        /// Reports every existing name at once, so names added before a listener was set are not
        /// lost.
        /// </summary>
        public void SetListener(IPickSequenceListener listener)
        {
            lock (_Baton)
            {
                _Listener = listener;
                _Listener.SequenceInUse(SequenceId, AllNames());
            }
        }

        /// <summary>
        /// Building the PickId registers the Name globally, and a null Name is stored as
        /// UnNamedName. Adding a name that is already in the set still notifies the listener, which
        /// accepts the repeat for the same item.
        /// </summary>
        public void AddManual(Name name)
        {
            lock(_Baton)
            {
                PickId id = new PickId(name);
                _Manual.Add(id.Name);

                if (_Listener != null)
                    _Listener.NewNameInUse(SequenceId, id.Name);
            }
        }

        /// <summary>
        /// The global mapping entry is released first, even when the name is not in _Manual; the
        /// listener is told only when the set actually held the name.
        /// </summary>
        public void RemoveManual(Name name)
        {
            lock (_Baton)
            {
                PickIdMapping.UnUse(name);
                if (_Manual.Remove(name))
                {
                    if (_Listener != null)
                        _Listener.NameUnUsed(SequenceId, name);
                }
            }
        }

        /// <summary>
        /// Each call registers the generator's name for this index, reusing the name's pick index
        /// if it is already mapped, and reports it to the listener.
        /// </summary>
        public PickId Auto(int index = 0)
        {
            lock (_Baton)
            {
                var name = _Auto[index];
                var id = new PickId(name);
                if(_Listener != null)
                    _Listener.NewNameInUse(SequenceId, id.Name);
                return id;
            }
        }

        /// <summary>
        /// The name is read before the index is removed, so it can still be released globally and
        /// reported.
        /// </summary>
        public void RemoveAuto(int index)
        {
            lock (_Baton)
            {
                var name = _Auto[index];
                PickIdMapping.UnUse(name);
                _Auto.Remove(index);

                if(_Listener != null)
                    _Listener.NameUnUsed(SequenceId, name);
            }
        }

        public bool Contains(Name id)
        {
            lock(_Baton)
                return _Auto.Contains(id) || _Manual.Contains(id);
        }

        /// <summary>
        /// Only empties the local set: neither PickIdMapping nor the listener is told, so those
        /// names keep their indices and owners.
        /// </summary>
        public void ClearManual()
        {
            lock (_Baton)
            {
                _Manual.Clear();
            }
        }

        /// <summary>
        /// Returns a new array with the automatic names first, then the manual ones in HashSet
        /// order.
        /// </summary>
        public Name[] AllNames()
        {
            lock (_Baton)
            {
                var auto = _Auto.AllNames();
                var man = _Manual.ToArray();

                var all = new Name[auto.Length + man.Length];
                int n = 0;

                for (int i = 0; i < auto.Length; i++)
                    all[n++] = auto[i];

                for (int i = 0; i < man.Length; i++)
                    all[n++] = man[i];

                return all;
            }
        }
    }
}
