/*
 * Holds the settings for a certificate request: a validity window, a subject name, a key size and
 * a flag. Each value is read and written through a paired get and set method that does no
 * checking.
 */
using System;
using System.Security.Cryptography.X509Certificates;

sealed class CertificateRequestOptions
{
    DateTime m_notBefore;
    DateTime m_notAfter;
    X500DistinguishedName m_subjectName;
    int m_keySize;
    bool m_selfSigned;

    public CertificateRequestOptions()
    {
        // DateTime.Today is midnight of the current day, so the defaults run from midnight
        // yesterday to the same day ten years on, and a request made today is already inside its
        // window.
        DateTime dtNow = DateTime.Today;

        SetValidFrom(dtNow.AddDays(-1));
        SetValidTo(dtNow.AddYears(10));

        SetSubject(new X500DistinguishedName("CN=PROJECT_NAME_HERE"));
        SetKeySize(4096);
    }

    public DateTime GetValidFrom()
    {
        return m_notBefore;
    }

    public void SetValidFrom(DateTime value)
    {
        m_notBefore = value;
    }

    public DateTime GetValidTo()
    {
        return m_notAfter;
    }

    public void SetValidTo(DateTime value)
    {
        m_notAfter = value;
    }

    public X500DistinguishedName GetSubject()
    {
        return m_subjectName;
    }

    public void SetSubject(X500DistinguishedName value)
    {
        m_subjectName = value;
    }

    public int GetKeySize()
    {
        return m_keySize;
    }

    public void SetKeySize(int value)
    {
        m_keySize = value;
    }

    /// <summary>
    /// The enabled flag is stored in m_selfSigned, and the constructor leaves it false.
    /// </summary>
    public bool GetIsEnabled()
    {
        return m_selfSigned;
    }

    public void SetIsEnabled(bool value)
    {
        m_selfSigned = value;
    }
}
