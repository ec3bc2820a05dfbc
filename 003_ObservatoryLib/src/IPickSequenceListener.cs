namespace ObservatoryLib
{
    /// <summary>
    /// Implementing this interface marks a class as a sequence pick listener.  The meaning
    /// of this is that the owner has an ability to create unique picking sequences for its owned
    /// visual elements.
    /// </summary>
    public interface IPickSequenceListener
    {
        /// <summary>
        /// Tracks the names in use within a pick sequence, so that each owned element keeps a
        /// unique pick id.
        /// </summary>
        void NewNameInUse(SeqId sequence, Name name);

        void NameUnUsed(SeqId sequence, Name name);

        void SequenceInUse(SeqId sequence, Name[] existingIds);

        void SequenceUnUsed(PickNameSequence sequence);
    }

    /// <summary>
    /// This variant on the pick sequence listener allows implementers to determine what data items
    /// are associated with a pick click result.
    /// </summary>
    public interface IPickSequenceListener<T> : IPickSequenceListener
    {
        void RegisterSequenceToItem(T item, PickNameSequence sequence);
    }
}
