/*
 * Describes one vertex array object for upload: element indices, float arrays with flags marking
 * which are outdated, primitive and VAO type, and GL conditions.
 */
namespace ObservatoryLib;

public interface IVaoSerializer
{
    uint[] Elements();

    Name Id { get; }

    bool[] OutdatedArrays();

    float[] GetArray(int index);

    void Forgotten();

    PrimType Prim { get; }

    VaoType Vao { get; }

    GlConditions GetConditions(IRenderer renderer);
}
