/*
 * Carries the result of CertificateManager.CreateCertificate: the new certificate's subject name,
 * its thumbprint and the certificate list read right after it was added.
 */
using System.Collections.Generic;

internal sealed class CertificateRecord
{
  private string name;
  private string thumbprint;
  private IList<CertificateEntry> entries;

  public CertificateRecord()
  {
  }

  public string GetName()
  {
    return this.name;
  }

  public void SetName(string value)
  {
    this.name = value;
  }

  public string GetThumbprint()
  {
    return this.thumbprint;
  }

  public void SetThumbprint(string value)
  {
    this.thumbprint = value;
  }

  public IList<CertificateEntry> GetEntries() => this.entries;

  public void SetEntries(IList<CertificateEntry> value) => this.entries = value;
}
