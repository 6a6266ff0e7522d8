/*
 * Wraps a native cryptographic context handle. The constructor assigns a fresh GUID container
 * name, provider type 1 and flags 8. AcquireContext must succeed before CreateCertificate,
 * OpenStore or ReleaseKey is called, because each of them passes through EnsureReady and throws
 * while the handle is still zero. CreateCertificate first generates a key through OpenStore, then
 * builds a certificate for the options' subject and validity range. Disposal hands an acquired
 * handle back to native code.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

internal sealed class CryptoContextHandle : DisposableBase
{
    private string containerName;
    private string providerName;
    private int providerType;
    private int flags;
    /// <summary>
    /// Stays IntPtr.Zero until AcquireContext succeeds, and EnsureAcquired tests exactly that.
    /// </summary>
    private IntPtr handle = IntPtr.Zero;

    public CryptoContextHandle()
    {
        this.ThrowIfDisposed(Guid.NewGuid().ToString());
        this.SetProviderType(1);
        this.SetFlags(8);
    }

    /// <summary>
    /// Returns the raw handle without a disposal check. Before AcquireContext it returns
    /// IntPtr.Zero.
    /// </summary>
    public IntPtr ThrowIfDisposed()
    {
        return this.handle;
    }

    public string GetContainerName()
    {
        return this.containerName;
    }

    /// <summary>
    /// Sets the container name. The constructor passes it a new GUID string.
    /// </summary>
    public void ThrowIfDisposed(string name)
    {
        this.containerName = name;
    }

    public string GetProviderName()
    {
        return this.providerName;
    }

    public void SetProviderName(string name)
    {
        this.providerName = name;
    }

    public int GetProviderType()
    {
        return this.providerType;
    }

    public void SetProviderType(int type)
    {
        this.providerType = type;
    }

    public int GetFlags()
    {
        return this.flags;
    }

    public void SetFlags(int value)
    {
        this.flags = value;
    }

    public void AcquireContext()
    {
        base.ThrowIfDisposed();
        // The out argument writes straight into the handle field. On failure the helper raises the
        // last native error.
        if (!CryptoApi.o(out this.handle, this.GetContainerName(), this.GetProviderName(), this.GetProviderType(), this.GetFlags()))
        {
            NativeErrorHelper.ThrowIfLastError();
        }
    }

    public X509Certificate2 CreateCertificate(CertificateRequestOptions options)
    {
        this.EnsureReady();
        // The key is generated from the options' enabled flag and key size before the certificate
        // call that relies on the container.
        this.OpenStore(options.GetIsEnabled(), options.GetKeySize());
        IntPtr certificateContext;
        byte[] subject = options.GetSubject().RawData;
        CryptoApi.KeyContainerInfo containerInfo = new CryptoApi.KeyContainerInfo
        {
            o = this.GetContainerName(),
            U = 1,
            y = 1
        };
        CryptoApi.ProviderInfo providerInfo = new CryptoApi.ProviderInfo
        {
            o = StringLookup.o(-85459363)
        };
        // Pins the subject bytes so the native call gets a fixed pointer. The pin is released
        // right after the call, before the result is checked.
        GCHandle subjectHandle = GCHandle.Alloc(subject, GCHandleType.Pinned);
        certificateContext = CryptoApi.o(this.handle, new CryptoApi.DataBlob(subject.Length, subjectHandle.AddrOfPinnedObject()), 0, containerInfo, providerInfo, this.ToFileTime(options.GetValidFrom()), this.ToFileTime(options.GetValidTo()), IntPtr.Zero);
        subjectHandle.Free();
        if (IntPtr.Zero == certificateContext)
        {
            NativeErrorHelper.ThrowIfLastError();
        }
        X509Certificate2 certificate = new X509Certificate2(certificateContext);
        // If this second call on the new context fails, the last native error is thrown instead of
        // returning the certificate.
        if (!CryptoApi.r(certificateContext))
        {
            NativeErrorHelper.ThrowIfLastError();
        }
        return certificate;
    }

    /// <summary>
    /// DateTime.ToFileTime treats an unspecified or local value as local time and yields UTC ticks
    /// of 100 ns counted from 1601. That count is then handed to a native conversion that fills the
    /// FileTime object.
    /// </summary>
    private CryptoApi.FileTime ToFileTime(DateTime value)
    {
        long fileTime = value.ToFileTime();
        CryptoApi.FileTime result = new CryptoApi.FileTime();
        if (!CryptoApi.o(ref fileTime, result))
        {
            NativeErrorHelper.ThrowIfLastError();
        }
        return result;
    }

    public FixedModeStub OpenStore(bool exportable, int keySize)
    {
        this.EnsureReady();
        // The exportable flag sets the low bit and the key size goes into the upper 16 bits. For
        // example, exportable with 2048 gives 0x08000001.
        uint keyFlags = (uint)((exportable ? 1 : 0) | (keySize << 16));
        IntPtr keyHandle;
        if (!CryptoApi.o(this.handle, 1, keyFlags, out keyHandle))
        {
            NativeErrorHelper.ThrowIfLastError();
        }
        return new FixedModeStub(this, keyHandle);
    }

    /// <summary>
    /// Checks that this context is live and acquired before passing the resource's handle to native
    /// code.
    /// </summary>
    internal void ReleaseKey(OwnedResource resource)
    {
        this.EnsureReady();
        if (!CryptoApi.o(resource.ThrowIfDisposed()))
        {
            NativeErrorHelper.ThrowIfLastError();
        }
    }

    /// <summary>
    /// Only an acquired handle is handed back. A native failure throws only when disposing is true
    /// and is otherwise ignored.
    /// </summary>
    protected override void DisposeResources(bool disposing)
    {
        if (this.handle != IntPtr.Zero && !CryptoApi.o(this.handle, 0))
        {
            if (disposing)
            {
                NativeErrorHelper.ThrowIfLastError();
            }
        }
    }

    /// <summary>
    /// Disposal is checked first, then a zero handle throws InvalidOperationException.
    /// </summary>
    private void EnsureReady()
    {
        base.ThrowIfDisposed();
        this.EnsureAcquired();
    }

    private void EnsureAcquired()
    {
        if (IntPtr.Zero == this.handle)
        {
            throw new InvalidOperationException(StringLookup.o(-85459423));
        }
    }
}
