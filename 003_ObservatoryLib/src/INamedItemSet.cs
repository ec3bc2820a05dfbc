using System.Collections.Generic;

namespace ObservatoryLib
{
    /// <summary>
    /// Collection with add, remove reporting success, and listing of existing items.
    /// </summary>
    public interface INamedItemSet<T>
    {
        void Add(T item);

        bool Remove(T item);

        List<T> ExistingItems();
    }
}
