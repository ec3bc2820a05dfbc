/*
 * Holds float arrays keyed by Name and flattens them into one buffer through SerializeBuffers.
 */
namespace ObservatoryLib;

public interface IReusableBuffer
{
    void AddOrUpdateItem(Name id, float[] values);

    void ReleaseItem(Name id);

    void Clear();

    bool SerializeBuffers(out float[] buffer, out int maxIndex);
}
