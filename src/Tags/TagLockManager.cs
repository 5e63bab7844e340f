/*
 * Wraps the general lock manager so that callers sorting tags under one parent contend for one
 * lock name per parent.
 */
using Core.Locking;

namespace Platform.Products.LegacyRussian.Tags;

public class TagLockManager
{
    private readonly ILockManager _lockManager;

    public TagLockManager
    (
        ILockManager lockManager
    )
    {
        _lockManager = lockManager;
    }

    /// <summary>
    /// A missing parent maps to the literal segment "null", so all root-level tags share one lock
    /// name, while each parent id gets its own.
    /// </summary>
    public Task<ILock> TryLockSortByParentId(Guid? parentId) =>
        _lockManager.TryAcquire($"product.tag.sort.parent.{(parentId.HasValue ? parentId.ToString() : "null")}");
}
