/*
 * License record that is always marked as trial, never reports being past its issue date, and is
 * built with the given date as both of its dates and a count of 1.
 */
using System;
using System.IO;
using Microsoft.Win32.TaskScheduler;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Run
{
	internal sealed class UpdateReminderCheck : LicenseInfo
	{
		public UpdateReminderCheck(DateTime issueDate) : base(ResourceStrings.GetString(-1051515501), issueDate, issueDate, 1)
		{
			this.SetTrial(true);
		}

		public override bool IsPastIssueDate()
		{
			return false;
		}

		/// <summary>
		/// True for option value 1, when either table has more than 5000 rows, or when more than 30
		/// columns are included. Example: 4000 and 6000 rows give true, while 5000 and 5000 rows
		/// with 30 columns give false for other options.
		/// </summary>
		public override bool CanSynchronise(SynchronisationOption option, DataCompare compare)
		{
			return option == (SynchronisationOption)1 || compare.TableA.Rows.Count > 5000 || compare.TableB.Rows.Count > 5000 || compare.Schema.GetIncludedColumns().Count > 30;
		}

		/// <summary>
		/// True when a file in the application directory is missing or was last written 60 or more
		/// days ago. Example: written 10 days ago gives false.
		/// </summary>
		public override bool IsEnterpriseEdition()
		{
			FileInfo fileInfo = new FileInfo(Path.Combine(ProductInfo.ApplicationDirectory, ResourceStrings.GetString(-1051515518)));
			return !fileInfo.Exists || DateTime.Now >= fileInfo.LastWriteTime.AddDays(60.0);
		}
	}
}
