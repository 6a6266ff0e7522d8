/*
 * Holds the data of one license: id, issue and expiry dates, seat count, owner, activation key,
 * activated/trial/read-only flags and a list of claims. The id, dates and count can only be set
 * through the constructors, while owner, activation key and claims stay writable afterwards and
 * the flags are writable only inside the assembly. The constructors chain from the four-argument
 * form through the parameterless one, so defaults are applied first and then overwritten. Expiry
 * depends on both the current time and the product release day, and the two virtual capability
 * checks deny everything unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;
using Belverel.DataSync.Engine;

/// <summary>
/// LicenseInfo
/// </summary>
internal class LicenseInfo
{
    /// <summary>
    /// Assigned only in the four-argument constructor, so it stays null when the parameterless
    /// constructor is used on its own.
    /// </summary>
    private readonly string licenseId;
    private DateTime issueDate;
    private DateTime expiryDate;
    private int licenseCount;
    private string ownerName;
    private string activationKey;
    private bool activated;
    private bool trial;
    private bool readOnly;
    /// <summary>
    /// Null after the parameterless constructor; the dated constructors replace it with an empty
    /// list.
    /// </summary>
    private IList<LicenseValidatorRequestClaim> claims;

    // <summary>
    // Initializes a new instance of the <see cref="T:LicenseInfo"/> class.
    // </summary>
    public LicenseInfo()
    {
        // Defaults to one seat and an owner name taken from the resource strings; the dated
        // constructors run this first and then overwrite the count, but keep this owner.
        SetLicenseCount(1);
        SetOwnerName(ResourceStrings.GetString(-1051515465));
    }

    // <summary>
    // Initializes a new instance of the <see cref="T:LicenseInfo"/> class issued today.
    // </summary>
    public LicenseInfo(string id, DateTime expiry, int count)
        : this(id, expiry, DateTime.Today, count)
    {
    }

    // <summary>
    // Initializes a new instance of the <see cref="T:LicenseInfo"/> class.
    // </summary>
    public LicenseInfo(string id, DateTime expiry, DateTime issued, int count)
        : this()
    {
        licenseId = id;
        SetExpiryDate(expiry);
        SetLicenseCount(count);
        SetIssueDate(issued);
        // Each dated license gets its own empty list, so GetClaims returns null only if
        // SetClaims(null) is called later.
        SetClaims(new List<LicenseValidatorRequestClaim>());
    }

    public DateTime GetIssueDate()
    {
        return issueDate;
    }

    private void SetIssueDate(DateTime value)
    {
        issueDate = value;
    }

    public DateTime GetExpiryDate()
    {
        return expiryDate;
    }

    private void SetExpiryDate(DateTime value)
    {
        expiryDate = value;
    }

    public int GetLicenseCount()
    {
        return licenseCount;
    }

    private void SetLicenseCount(int value)
    {
        licenseCount = value;
    }

    public string GetOwnerName()
    {
        return ownerName;
    }

    public void SetOwnerName(string value)
    {
        ownerName = value;
    }

    public string GetActivationKey()
    {
        return activationKey;
    }

    public void SetActivationKey(string value)
    {
        activationKey = value;
    }

    public string GetLicenseId()
    {
        return licenseId;
    }

    public bool IsActivated()
    {
        return activated;
    }

    internal void SetActivated(bool value)
    {
        activated = value;
    }

    // <summary>
    // Expired when past the expiry date or when the product was released after the issue date.
    // </summary>
    public bool IsLicenseExpired()
    {
        // Either test alone is enough: a license whose issue date is earlier than
        // ProductInfo.RELEASE_DAY reports expired even when its expiry date is years ahead.
        return DateTime.UtcNow > GetExpiryDate() || ProductInfo.RELEASE_DAY > GetIssueDate();
    }

    public virtual bool IsPastIssueDate()
    {
        return DateTime.UtcNow > GetIssueDate();
    }

    public bool IsTrial()
    {
        return trial;
    }

    internal void SetTrial(bool value)
    {
        trial = value;
    }

    public bool IsReadOnly()
    {
        return readOnly;
    }

    internal void SetReadOnly(bool value)
    {
        readOnly = value;
    }

    public IList<LicenseValidatorRequestClaim> GetClaims()
    {
        return claims;
    }

    public void SetClaims(IList<LicenseValidatorRequestClaim> value)
    {
        claims = value;
    }

    /// <summary>
    /// The base class allows no synchronisation option for any comparison; only an overriding
    /// subclass can return true.
    /// </summary>
    public virtual bool CanSynchronise(SynchronisationOption option, DataCompare compare)
    {
        return false;
    }

    public virtual bool IsEnterpriseEdition()
    {
        return false;
    }
}
