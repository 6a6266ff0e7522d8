/*
 * Holds a licence's dates, edition, licensee and state flags, and derives out-of-date checks from
 * those dates. In this type CanSynchronise always returns false and AllowsOffline is false; both
 * are virtual so subclasses can change them.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;
using Belverel.DataSync.Engine;

internal class LicenseInfo
{
    public LicenseInfo()
    {
        // The other constructors chain here, so these defaults apply first, and the passed edition
        // then overwrites 1.
        this.Edition = 1;
        this.Licensee = StringLookup.Get(-85471476);
    }

    /// <summary>
    /// IssueDate defaults to today's local date.
    /// </summary>
    public LicenseInfo(string productName, DateTime expiryDate, int edition)
        : this(productName, expiryDate, DateTime.Today, edition)
    {
    }

    public LicenseInfo(string productName, DateTime expiryDate, DateTime issueDate, int edition)
        : this()
    {
        this.ProductName = productName;
        this.ExpiryDate = expiryDate;
        this.Edition = edition;
        this.IssueDate = issueDate;
        // Only this constructor path creates the Claims list; the parameterless constructor leaves
        // it null.
        this.Claims = new List<LicenseValidatorRequestClaim>();
    }

    public DateTime IssueDate { get; private set; }

    public DateTime ExpiryDate { get; private set; }

    public int Edition { get; private set; }

    public string Licensee { get; set; }

    public string ProductCode { get; set; }

    public string ProductName { get; }

    public bool IsTrial { get; internal set; }

    public bool IsOutOfDate
    {
        // True when the current UTC time is past ExpiryDate, or when ProductInfo.RELEASE_DAY is
        // later than IssueDate. For example, a licence issued before that release day counts as
        // out of date even before it expires.
        get { return DateTime.UtcNow > this.ExpiryDate || ProductInfo.RELEASE_DAY > this.IssueDate; }
    }

    public virtual bool IsExpiredByIssue
    {
        // True once the current UTC time passes IssueDate, so any issue date in the past makes
        // this true.
        get { return DateTime.UtcNow > this.IssueDate; }
    }

    public bool IsLicensed { get; internal set; }

    public bool IsValid { get; internal set; }

    public IList<LicenseValidatorRequestClaim> Claims { get; set; }

    public virtual bool CanSynchronise(SynchronisationOption option, DataCompare compare)
    {
        return false;
    }

    public virtual bool AllowsOffline
    {
        get { return false; }
    }
}
