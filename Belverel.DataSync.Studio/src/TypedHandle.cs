/*
 * A resource owned by a crypto context handle. CreateResource reports its kind as Key.
 */
using System;

internal sealed class TypedHandle : OwnedResource
{
    internal TypedHandle(CryptoContextHandle owner, IntPtr handle) : base(owner, handle)
    {
    }

    public override HandleKind CreateResource()
    {
        return HandleKind.Key;
    }
}
