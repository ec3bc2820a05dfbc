/*
 * Identifies a lock by a random Guid, a sequential integer VizId counted from zero, and a name
 * that defaults to "Viz@" followed by the current local time.
 */
using System;

namespace ObservatoryLib
{
    public class NamedLock
    {
        static int TotalIds = 0;

        public readonly Guid Id;
        public int VizId;
        public readonly string Name;

        private static object _StaticBaton = new object();
        public NamedLock(string name = null)
        {
            // The static lock stops two constructors from running the counter step in GetNextId at
            // the same time.
            lock (_StaticBaton)
            {
                Id = Guid.NewGuid();
                VizId = GetNextId();
                if (name == null)
                {
                    name = "Viz@" + DateTime.Now.ToString();
                }
                Name = name;
            }
        }

        public static int GetNextId()
        {
            int id = NamedLock.TotalIds;
            NamedLock.TotalIds += 1;
            return id;
        }
    }
}
