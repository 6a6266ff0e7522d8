/*
 * Manages RSA certificates in the local machine store and the key files that hold secrets
 * encrypted with them. CreateCertificate makes a self-signed certificate through
 * CryptoContextHandle, saves it with a persisted machine key, and returns it together with a fresh
 * ListCertificates snapshot. GenerateAesKey produces a hex key. SaveCertificate turns that hex
 * back into bytes, encrypts them with a certificate's public key, and writes the result to an XML
 * key file. ListCertificateFiles later reads those files back through ReadKeyFile, which decrypts
 * each secret with the private key and masks it through GetMaskedSecret.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Belverel.DataSync;

internal sealed class CertificateManager
{
  public CertificateManager()
  {
  }

  /// <summary>
  /// Uses RSA-OAEP with SHA-256 and the certificate's public key, then returns the ciphertext as
  /// Base64 so it can be stored as text in a key file.
  /// </summary>
  public string Encrypt2(X509Certificate2 certificate, byte[] data)
  {
    return Convert.ToBase64String(RSACertificateExtensions.GetRSAPublicKey(certificate).Encrypt(data, RSAEncryptionPadding.OaepSHA256));
  }

  /// <summary>
  /// Needs the certificate's private key, and the padding must match Encrypt2. The plaintext comes
  /// back in the dash-grouped hex form built by ToHexString, not as raw bytes.
  /// </summary>
  private string Decrypt(X509Certificate2 certificate, byte[] data)
  {
    return this.ToHexString(RSACertificateExtensions.GetRSAPrivateKey(certificate).Decrypt(data, RSAEncryptionPadding.OaepSHA256));
  }

  /// <summary>
  /// Returns the first two and last two hex characters of the decrypted secret, with a looked-up
  /// marker between them, or null on any failure.
  /// </summary>
  public string GetMaskedSecret(string thumbprint, string encryptedSecret)
  {
    try
    {
      using (X509Store certificateStore = new X509Store(StoreLocation.LocalMachine))
      {
        certificateStore.Open(OpenFlags.ReadOnly);
        X509Certificate2 certificate = Enumerable.OfType<X509Certificate2>((IEnumerable) certificateStore.Certificates.Find(X509FindType.FindByThumbprint, (object) thumbprint, false)).FirstOrDefault<X509Certificate2>();
        // An unknown thumbprint leaves certificate null, so this line throws
        // NullReferenceException. That is a SystemException, so the catch below turns it into a
        // null result, the same as bad Base64 or a failed decryption.
        if (!certificate.HasPrivateKey)
          throw new ApplicationException(string.Format(StringLookup.o(-85469482), (object) thumbprint));
        string str = this.Decrypt(certificate, Convert.FromBase64String(encryptedSecret));
        // A decrypted string shorter than two characters makes Substring throw
        // ArgumentOutOfRangeException, which is also caught and gives null.
        return str.Substring(0, 2) + StringLookup.o(-85469326) + str.Substring(str.Length - 2);
      }
    }
    catch (SystemException)
    {
    }
    catch (ApplicationException)
    {
    }
    return (string) null;
  }

  /// <summary>
  /// The single-argument X509Store constructor opens the personal store of the machine. Every
  /// certificate that matches the looked-up key usage is listed, including expired ones, because
  /// validOnly is false.
  /// </summary>
  public List<CertificateEntry> ListCertificates()
  {
    using (X509Store certificateStore = new X509Store(StoreLocation.LocalMachine))
    {
      certificateStore.Open(OpenFlags.ReadOnly);
      return Enumerable.OfType<X509Certificate2>((IEnumerable) certificateStore.Certificates.Find(X509FindType.FindByKeyUsage, (object) StringLookup.o(-85469376), false)).Select<X509Certificate2, CertificateEntry>(cer =>
      {
        CertificateEntry entry = new CertificateEntry();
        entry.o(cer.SubjectName.Name);
        entry.r(cer.Thumbprint);
        return entry;
      }).ToList<CertificateEntry>();
    }
  }

  /// <summary>
  /// Creates a certificate with a subject name that is not yet taken, adds it to the machine
  /// personal store and returns its name, thumbprint and the refreshed certificate list.
  /// </summary>
  public CertificateRecord CreateCertificate(string name)
  {
    using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
    {
      store.Open(OpenFlags.ReadWrite);
      // Counts upward until no certificate in the store matches the candidate name. For example,
      // if both the plain name and the name formatted with 1 are taken, num ends at 2. Only the
      // first try searches the bare name; the subject below adds a looked-up prefix in that case.
      int num = 0;
      while (Enumerable.OfType<X509Certificate>((IEnumerable) store.Certificates.Find(X509FindType.FindBySubjectName, (object) (num > 0 ? string.Format(StringLookup.o(-85469394), (object) name, (object) num) : name), false)).Any<X509Certificate>())
        ++num;
      using (CryptoContextHandle cryptoContext = new CryptoContextHandle())
      {
        cryptoContext.AcquireContext();
        CertificateRequestOptions options = new CertificateRequestOptions();
        options.SetIsEnabled(true);
        options.SetKeySize(4096);
        options.SetSubject(new X500DistinguishedName(num > 0 ? string.Format(StringLookup.o(-85469385), (object) name, (object) num) : StringLookup.o(-85469379) + name));
        // The validity runs from yesterday to ten years from today, so the certificate is already
        // valid on the day it is made, whatever the time of day.
        options.SetValidFrom(DateTime.Today.AddDays(-1.0));
        options.SetValidTo(DateTime.Today.AddYears(10));
        X509Certificate2 cer = cryptoContext.CreateCertificate(options);
        // The certificate goes out through a PFX export and comes back in with MachineKeySet,
        // PersistKeySet and Exportable. This keeps the private key stored with the machine after
        // this call ends, which later Decrypt calls need.
        byte[] rawData = cer.Export(X509ContentType.Pfx);
        store.Add(new X509Certificate2(rawData, (string) null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
        // The store is closed before ListCertificates runs, because that method opens its own
        // store to build the snapshot.
        store.Close();
        CertificateRecord record = new CertificateRecord();
        record.SetEntries(this.ListCertificates());
        record.SetName(cer.SubjectName.Name);
        record.SetThumbprint(cer.Thumbprint);
        return record;
      }
    }
  }

  /// <summary>
  /// The key is hex text from GenerateAesKey. It is turned into bytes and encrypted to the
  /// certificate. An empty url writes the single machine key file. Otherwise the file is named
  /// after the URL authority and placed in the machine folder or the user folder, depending on
  /// machineWide. Any existing file at that path is overwritten.
  /// </summary>
  public void SaveCertificate(string thumbprint, string key, string url, bool machineWide)
  {
    using (X509Store certificateStore = new X509Store(StoreLocation.LocalMachine))
    {
      certificateStore.Open(OpenFlags.ReadOnly);
      X509Certificate2 x509Certificate2 = Enumerable.OfType<X509Certificate2>((IEnumerable) certificateStore.Certificates.Find(X509FindType.FindByThumbprint, (object) thumbprint, false)).FirstOrDefault<X509Certificate2>();
      // The certificate must have a private key even though only the public key encrypts here;
      // without it, the saved secret could not be read back by GetMaskedSecret.
      if (!x509Certificate2.HasPrivateKey)
        throw new ApplicationException(string.Format(StringLookup.o(-85469482), (object) thumbprint));
      if (string.IsNullOrEmpty(url))
      {
        File.WriteAllText(this.GetMachineKeyPath(), string.Format(StringLookup.o(-85469433), (object) StringLookup.o(-85469194), (object) thumbprint, (object) this.Encrypt2(x509Certificate2, this.FromHexString(key))));
      }
      else
      {
        Uri uri = new Uri(url);
        string str1 = Path.Combine(machineWide ? ProductInfo.EncryptionKeysFolder : ProductInfo.UserEncryptionKeysFolder, string.Format(StringLookup.o(-85469244), (object) FileCache.UrlToFilePath(uri.Authority)));
        string authority = uri.Authority;
        string contents = string.Format(StringLookup.o(-85469222), (object) authority, (object) thumbprint, (object) this.Encrypt2(x509Certificate2, this.FromHexString(key)));
        File.WriteAllText(str1, contents);
      }
    }
  }

  /// <summary>
  /// A 256-bit key is 32 bytes. ToHexString puts a dash before bytes 3, 6, …, 30, so the text holds
  /// ten dashes.
  /// </summary>
  public string GenerateAesKey()
  {
    using (AesCng aesCng = new AesCng()
    {
      KeySize = 256
    })
    {
      aesCng.GenerateKey();
      return this.ToHexString(aesCng.Key);
    }
  }

  /// <summary>
  /// Builds the list in a fixed order: the machine key file first, then the files in the machine
  /// folder, then the files in the user folder. Both folders must exist, or GetFiles throws.
  /// </summary>
  public IList<MetadataRecord> ListCertificateFiles()
  {
    List<MetadataRecord> recordList = new List<MetadataRecord>();
    if (File.Exists(this.GetMachineKeyPath()))
      recordList.Add(this.ReadKeyFile(this.GetMachineKeyPath(), StringLookup.o(-85469302)));
    DirectoryInfo directoryInfo1 = new DirectoryInfo(ProductInfo.EncryptionKeysFolder);
    foreach (FileInfo file in directoryInfo1.GetFiles(StringLookup.o(-85469291)))
    {
      // The machine key file was already added above, so it is skipped here in case it also sits
      // in this folder and would appear twice.
      if (!file.FullName.Equals(this.GetMachineKeyPath(), StringComparison.OrdinalIgnoreCase))
        recordList.Add(this.ReadKeyFile(file.FullName, StringLookup.o(-85469302)));
    }
    DirectoryInfo directoryInfo2 = new DirectoryInfo(ProductInfo.UserEncryptionKeysFolder);
    foreach (FileInfo fileInfo in directoryInfo2.GetFiles(StringLookup.o(-85469291)))
    {
      if (!fileInfo.FullName.Equals(this.GetMachineKeyPath(), StringComparison.OrdinalIgnoreCase))
        recordList.Add(this.ReadKeyFile(fileInfo.FullName, StringLookup.o(-85470103)));
    }
    return recordList;
  }

  /// <summary>
  /// Does nothing for a null or empty path, or for a path that does not exist.
  /// </summary>
  public void DeleteCertificateFile(string path)
  {
    if (string.IsNullOrEmpty(path) || !File.Exists(path))
      return;
    File.Delete(path);
  }

  /// <summary>
  /// Formats each byte with a looked-up format string and puts a dash before every third byte after
  /// the first. Six bytes give b0b1b2-b3b4b5.
  /// </summary>
  private string ToHexString(byte[] data)
  {
    StringBuilder stringBuilder = new StringBuilder();
    int num = 0;
    foreach (byte value in data)
    {
      if (num > 0 && num % 3 == 0)
        stringBuilder.Append('-');
      ++num;
      stringBuilder.Append(value.ToString(StringLookup.o(-85470081)));
    }
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Strips a looked-up separator, then parses two hex characters at each even index. Text of odd
  /// length makes the last Substring throw.
  /// </summary>
  private byte[] FromHexString(string text)
  {
    string hexText = text.Replace(StringLookup.o(-85470090), string.Empty);
    return Enumerable.ToArray<byte>(Enumerable.Select<int, byte>(Enumerable.Where<int>(Enumerable.Range(0, hexText.Length), index => index % 2 == 0), index => Convert.ToByte(hexText.Substring(index, 2), 16)));
  }

  private MetadataRecord ReadKeyFile(string path, string label)
  {
    // A null XmlResolver keeps Load from fetching external DTDs or entities named in the file.
    XmlDocument xmlDocument = new XmlDocument()
    {
      XmlResolver = (XmlResolver) null
    };
    xmlDocument.Load(path);
    XmlNode node = xmlDocument.SelectSingleNode(StringLookup.o(-85470130));
    // A missing attribute gives null here instead of throwing. A file without the selected node
    // makes node null, so the attribute access throws.
    string str1 = node.Attributes[StringLookup.o(-85470144)]?.Value;
    string str2 = node.Attributes[StringLookup.o(-85470123)]?.Value;
    string thumbprint = node.Attributes[StringLookup.o(-85470161)]?.Value;
    string innerText = node.InnerText;
    return new MetadataRecord()
    {
      Title = str1,
      Subtitle = str2,
      Caption = thumbprint,
      CreatedAt = File.GetCreationTime(path),
      Summary = path,
      Remarks = label,
      Notes = this.GetMaskedSecret(thumbprint, innerText)
    };
  }

  private string GetMachineKeyPath() => Path.Combine(ProductInfo.CommonApplicationDirectory, StringLookup.o(-85470146));
}
