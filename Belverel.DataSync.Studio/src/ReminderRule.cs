/*
 * License that is marked licensed and never expires by issue, built with the same date for both of
 * its dates.
 */
using System;
using System.IO;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Studio;

internal sealed class ReminderRule : LicenseInfo
{
    public ReminderRule(DateTime date) 
        : base(RS.Source6007, date, date, 1)
    {
        this.SetIsLicensed(true);
    }


    public override bool IsExpiredByIssue()
    {
        return false;
    }

    /// <summary>
    /// True for previews, or when either table has over 5000 rows or over 30 columns are included;
    /// for example, 4000 and 6000 rows give true.
    /// </summary>
    public override bool CanSynchronise(SynchronisationOption option, DataCompare compare)
    {
        if (option == SynchronisationOption.Preview)
        {
            return true;
        }

        if (compare.TableA.Rows.Count > 5000)
        {
            return true;
        }

        if (compare.TableB.Rows.Count > 5000)
        {
            return true;
        }

        if (compare.Schema.GetIncludedColumns().Count > 30)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// False only when the file exists and was written less than 60 days ago, for example 10 days
    /// ago; a missing or older file gives true.
    /// </summary>
    public override bool AllowsOffline()
    {
        string moduleFile = Path.Combine(Belverel.DataSync.ProductInfo.ApplicationDirectory, RS.Source6008);
        FileInfo moduleInfo = new FileInfo(moduleFile);
        if (moduleInfo.Exists)
        {
            DateTime now = DateTime.Now;
            if (now < moduleInfo.LastWriteTime.AddDays(60.0))
            {
                return false;
            }
        }
        return true;
    }
}
