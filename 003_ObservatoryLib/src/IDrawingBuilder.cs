/*
 * Builds named point, line and triangle drawings from typed points. Each primitive kind has the
 * same four operations: add, update colors, update positions, and count elements under a name.
 * Every mutating call takes a commit flag defaulting to true, so callers can pass false across
 * several changes and call Commit once at the end.
 */
namespace ObservatoryLib
{
    public interface IDrawingBuilder<TP, TV> where TP : IPoint<TP, TV> where TV : IV<TV>
    {
        void AddPoints(TP[] items, double?[] sizes = null, Name name = null, bool commit = true);

        void AddPoint(TP item, double? size = null, Name name = null, bool commit = true);

        void UpdatePointColors(Name name, IColor[] c1, bool commit = true);

        void UpdatePointPositions(Name name, TV[] v1, bool commit = true);

        int NumberOfPointElements(Name name);

       

        void AddLines(TP[] p1, TP[] p2, double? width = null, Name name = null, bool commit = true);

        void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true);

        void UpdateLinePositions(Name name, TV[] v1, TV[] v2, bool commit = true);

        int NumberOfLineElements(Name name);



        void AddTris(TP[] p1, TP[] p2, TP[] p3, Name name = null, bool commit = true);

        void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true);

        void UpdateTriPositions(Name name, TV[] v1, TV[] v2, TV[] v3, bool commit = true);

        int NumberOfTriElements(Name name);

        

        void Clear(Name name = null, bool commit = true);

        void Commit();
    }
}
