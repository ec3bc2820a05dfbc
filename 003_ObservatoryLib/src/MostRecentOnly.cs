/*
 * Holds one latest item under a lock. Update overwrites it, and Dequeue hands it back once, then
 * returns null until the next Update.
 */
namespace ObservatoryLib
{
    ///<summary>Only stores the most recently available item, discarding older items.</summary>
    public class MostRecentOnly<T> where T: class
    {
        T _Item;
        object _Baton = new object();

        public void Update(T item)
        {
            lock (_Baton)
            {
                _Item = item;
            }
        }

        public T Dequeue()
        {
            lock (_Baton)
            {
                var ret = _Item;
                _Item = null;
                return ret;
            }
        }
    }
}
