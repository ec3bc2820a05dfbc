/*
 * Caches renderable items that are addressed either by Name or by owner Guid. A caller can render,
 * release, test or reassign ownership of them one at a time or per owner. The generic form adds or
 * updates an item of type T under an owner.
 */
using System;

namespace ObservatoryLib;

public interface IVaoCacheGroup : IRenderAll
{
    void RenderItem(IRenderer renderer, Name itemId);

    void RenderItemsByOwner(IRenderer renderer, Guid ownerId);

    void ReleaseItem(Name id);

    void ReleaseItemsByOwner(Guid ownerId);

    bool ContainsItem(Name id);

    bool ContainsItemsByOwner(Guid id);

    void SwitchOwners(Guid oldOwner, Guid newOwner);

    void Clear();

    void FinalizeFrame();
}

public interface IVaoCacheGroup<T> : IVaoCacheGroup, IRenderAll
{
    void AddOrUpdateItem(Guid ownerId, T item);
}
