/*
 * Wraps a native handle tied to an owner context. ThrowIfDisposed returns the stored handle, and
 * managed disposal asks the owner to release this resource.
 */
using System;

internal abstract class OwnedResource : DisposableBase
{
    private CryptoContextHandle _owner;
    private IntPtr _handle;

    public abstract HandleKind CreateResource();

    internal OwnedResource(CryptoContextHandle owner, IntPtr handle)
    {
        _owner = owner;
        _handle = handle;
    }

    internal new IntPtr ThrowIfDisposed()
    {
        return _handle;
    }

    protected override void DisposeResources(bool disposing)
    {
        if (disposing)
        {
            _owner.ReleaseKey(this);
        }
    }
}
