/*
 * Writes synchronization results into Active Directory through System.DirectoryServices. Execute
 * must run first: it takes the Active Directory reader, builds the column mapping and an attribute
 * table keyed by display name, then runs adds, updates and deletes in that order. Each batch stops
 * as soon as status.ContinueProcessing turns false. Every item is wrapped invariantly, passed
 * through the optional Automation hooks, applied to a DirectoryEntry and then cleared of its sync
 * status. Errors go through HandleError, and progress is reported in a finally block. Adds run in
 * phases: create the entry, set the password and enable the account, then apply the deferred
 * values and group memberships.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// Summary description for ActiveDirectoryDataSourceWriter.
    /// </summary>
    public class ActiveDirectoryDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Set only by Execute; supplies directory entries, paths and writer settings such as
        /// SchemaClassName.
        /// </summary>
        private ActiveDirectoryDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Keyed by attribute DisplayName, which are the same names the mapped destination columns
        /// use. A lookup with an unknown key throws KeyNotFoundException, a SystemException, which
        /// is caught per item and routed to HandleError.
        /// </summary>
        private IDictionary<string, AttributeInfo> AttributeInfo { get; set; }

        private string LDAPRootPath { get { return DataSourceReader.LDAPRootPath; } }

        /// <summary>
        /// Indexed by AttributeInfo.ValueConverter; the converter decides both the written value
        /// and whether an attribute may be set at create or update time.
        /// </summary>
        private ConverterDictionary Converters { get; } = new ConverterDictionary();

        /// <summary>
        /// Relies on Execute having set DataSourceReader, Mapping and AttributeInfo.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list returns at once and reports no progress.
            if (items == null || items.Count <= 0) 
                return;
            
            var progress = 0;

            foreach (var item in items)
            {
                // Checked before each item, so entries already written stay written when
                // processing is stopped.
                if (!status.ContinueProcessing)
                    return;

                try
                {
                    var dataCompareItem = new DataCompareItemInvariant(item);

                    Automation?.BeforeAddItem(this, dataCompareItem, null);

                    if (dataCompareItem.Sync)
                    {
                        // Keys are destination display names such as DS-OU, DS-CN or
                        // DS-SAMAccountName.
                        var properties = AddItemToDictionary(Mapping, dataCompareItem);

                        var targetGroups = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                        // A DS-OU value that is not a string becomes null here, so the entry is
                        // created under LDAPPath in place of an OU path built from the root.
                        var ouContainer = properties.ContainsKey("DS-OU") ? properties["DS-OU"] as string : null;

                        // For example, a DS-CN of "Smith, John" gives the RDN "cn=Smith\, John".
                        var uid = "cn=" + EscapeRdnValue(GetCNFromProperties(properties));
                        
                        using (var container = ouContainer != null ? DataSourceReader.GetDirectoryEntry(ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, ouContainer)) : DataSourceReader.GetDirectoryEntry(DataSourceReader.LDAPPath))
                        {
                            // The child exists only in memory until the first CommitChanges below.
                            using (var child = container.Children.Add(uid, DataSourceReader.SchemaClassName))
                            {
                                // Mono's LDAP-based DirectoryEntries.Add does not give the new entry its class.
                                child.Properties["objectClass"].Value = DataSourceReader.SchemaClassName;

                                // Empty during creation, since the entry has no attributes yet for
                                // converters to read.
                                IReadOnlyDictionary<string, object> rec = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                var context = new ParserContext {Properties = rec, Reader = DataSourceReader};
                                
                                object password = null;
                                
                                foreach (var key in properties.Keys)
                                {	
                                    // Null values are neither written nor deferred.
                                    if (properties[key] == null) 
                                        continue;
                                    
                                    var attribInfo = AttributeInfo[key];

                                    var converter = Converters[attribInfo.ValueConverter];
                                    
                                    // There is no continue here, so a memberOf value still goes
                                    // through the create and update checks below.
                                    if (string.Equals(attribInfo.AttributeName, "memberOf", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //Update only after entry is created.
                                        targetGroups[key] = properties[key]; 
                                    }

                                    if (string.Equals(attribInfo.AttributeName, "name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue; //Do not set name on create
                                    }

                                    // The converted password is kept for SetPassword after the
                                    // entry exists. The value also falls through to the create and
                                    // update checks.
                                    if (string.Equals(attribInfo.AttributeName, "password", StringComparison.OrdinalIgnoreCase))
                                    {
                                        password = converter.ConvertValue(context, properties[key]); //Lookup Password
                                    }
                                                                        
                                    // Values a converter allows at create time are written now.
                                    // Those allowed only at update time go into targetGroups,
                                    // which holds every deferred value and not just groups.
                                    if (converter.IsValidForCreate)
                                    {
                                        child.Properties[attribInfo.AttributeName].Value = converter.ConvertValue(context, properties[key]);
                                    }
                                    else if (converter.IsValidForUpdate)
                                    {
                                        //Read-Write fields are updated in the next commit. 
                                        targetGroups[key] = properties[key];
                                            
                                    }
                                }

                                // The entry must exist in the directory before SetPassword can be
                                // invoked or its distinguishedName read back.
                                child.CommitChanges(); //Call Commit Changes to create the entry in Active Directory

                                if (password != null)
                                {
                                    // Calls the ADSI SetPassword method on the committed entry.
                                    child.Invoke("SetPassword", password);

                                    if (DataSourceReader.OnCreateChangePasswordNextLogon)
                                        child.Properties["pwdLastSet"].Value = 0;
                                    
                                    //to enable the account we need to unset the flag for disabled
                                    var flags = DataSchemaTypeConverter.ConvertTo<int>(child.Properties["userAccountControl"].Value);

                                    // For example, flags 0x0202 (514) become 0x0200 (512), a
                                    // normal enabled account.
                                    child.Properties["userAccountControl"].Value = flags & ~0x0002; //Mask out the disabled flag
                                    
                                    child.CommitChanges(); //Call Commit Changes to set the password
                                }

                                // Re-reads the created entry so that server-assigned values such
                                // as distinguishedName reach the converters in the second pass.
                                rec = DataSourceReader.DirectoryEntryToDictionary(child);

                                context = new ParserContext { Properties = rec, Reader = DataSourceReader };

                                var update = false;
                                
                                foreach (var targetKey in targetGroups.Keys)
                                {
                                    //We can now read back Read-Only fields such as DistinguishedName and other retrieved values.
                                    //We need to Set these fields now.
                                    var attribInfo = AttributeInfo[targetKey];

                                    var converter = Converters[attribInfo.ValueConverter];

                                    if (String.Equals(attribInfo.AttributeName, "memberOf", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //Update group memberships
                                        var userDN = (string)rec["distinguishedName"];
                                        
                                        // With no source groups, every target group is treated as
                                        // an addition.
                                        UpdateMemberGroups(userDN, null, DataSchemaTypeConverter.ConvertTo<string[]>(targetGroups[targetKey]), context, converter, status);
												
                                        continue;
                                    }

                                    if (string.Equals(attribInfo.AttributeName, "password", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    if (string.Equals(attribInfo.AttributeName, "name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    // Deferred values are written only when the converter allows
                                    // updates; password and name were handled or skipped earlier.
                                    if (converter.IsValidForUpdate)
                                    {
                                        child.Properties[attribInfo.AttributeName].Value = converter.ConvertValue(context, targetGroups[targetKey]);
                                        
                                        update = true;
                                    }
                                }

                                if (update)
                                {
                                    child.CommitChanges(); //Call Commit Changes to Update Fields that are Read-Only in the source-mapping
                                }
                            }

                            // Commits the parent container after the child has been disposed.
                            container.CommitChanges();
                        }

                        // ClearSyncStatus below also runs for items whose Sync flag is false,
                        // because only the directory work sits inside the Sync check.
                        Automation?.AfterAddItem(this, dataCompareItem, null);
                    }

					ClearSyncStatus(item);
				}
                catch (SystemException ex)
                {
					HandleError(status, ex);
                }
                finally
                {
                    // Counts every processed item, failed ones included; items skipped by the
                    // ContinueProcessing return are not counted.
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        /// <summary>
        /// DS-CN takes precedence over DS-SAMAccountName. ArgumentNullException is a
        /// SystemException, so a missing name fails only this item unless FailOnError is set.
        /// </summary>
        private string GetCNFromProperties(Dictionary<string, object> properties)
        {
            if(properties.TryGetValue("DS-CN", out var uid))
                return DataSchemaTypeConverter.ConvertTo<string>(uid);
            
            if (properties.TryGetValue("DS-SAMAccountName", out var samAccountName))
                return DataSchemaTypeConverter.ConvertTo<string>(samAccountName);

            throw new ArgumentNullException("DS-Account-CN or DS-SAMAccountName required to create new entry.");
        }

        /// <summary>
        /// Escapes the characters that are special in a relative distinguished name value.
        /// </summary>
        private static string EscapeRdnValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var sb = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (",+\"\\<>;=".IndexOf(c) >= 0 || (c == '#' && i == 0) || (c == ' ' && (i == 0 || i == value.Length - 1)))
                    sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Opens each entry by its target identifier and reads its current attributes so converters
        /// can see existing values. Only columns that map to the destination are applied.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                int progress = 0;
                                
                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;
                    
                    try
                    {
                        var dataCompareItem = new DataCompareItemInvariant(item);
                                                
                        var entryId = dataCompareItem.GetTargetIdentifier<string>();

                        Automation?.BeforeUpdateItem(this, dataCompareItem, entryId);
                        
                        if (dataCompareItem.Sync)
                        {
                            using (var de = DataSourceReader.GetDirectoryEntry(entryId))
                            {
                                IReadOnlyDictionary<string, object> ent = DataSourceReader.DirectoryEntryToDictionary(de);

                                var context = new ParserContext { Properties = ent, Reader = DataSourceReader };

                                object rename = null;
                                object move = null;
                                
                                var update = false;

                                foreach (var col in dataCompareItem.Row)
                                {
                                    if (!Mapping.ColumnMapsToDestination(col)) 
                                        continue;

                                    var key = Mapping.MapColumnToDestination(col);
                                    
                                    var attribInfo = AttributeInfo[key];

                                    var converter = Converters[attribInfo.ValueConverter];

                                    // Group changes are worked out from the column's before and
                                    // after values, not from the entry's current memberships.
                                    if (String.Equals(attribInfo.AttributeName, "memberOf", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //Update group memberships
                                        var sourceGroups = DataSchemaTypeConverter.ConvertTo<string[]>(col.BeforeColumnValue);
                                        var targetGroups = DataSchemaTypeConverter.ConvertTo<string[]>(col.AfterColumnValue);
										
                                        var userDN = (string)ent["distinguishedName"];

                                        UpdateMemberGroups(userDN, sourceGroups, targetGroups, context, converter, status);
												
                                        continue;
                                    }

                                    if (string.Equals(attribInfo.AttributeName, "password", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    if (string.Equals(attribInfo.AttributeName, "name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    // A cn change is deferred because it needs Rename, not a
                                    // property write.
                                    if (string.Equals(attribInfo.AttributeName, "cn", StringComparison.OrdinalIgnoreCase))
                                    {
                                        rename = converter.ConvertValue(context, col.AfterColumnValue);
                                        continue;
                                    }

                                    // The OU is matched on DisplayName, since DS-OU is a mapping
                                    // name rather than a directory attribute.
                                    if (string.Equals(attribInfo.DisplayName, "DS-OU", StringComparison.OrdinalIgnoreCase))
                                    {
                                        move = converter.ConvertValue(context, col.AfterColumnValue);
                                        continue;
                                    }

                                    //Update all entries that are not marked as Verify Only in the Target Map
                                    if (converter.IsValidForUpdate)
                                    {
                                        de.Properties[attribInfo.AttributeName].Value = converter.ConvertValue(context, col.AfterColumnValue);
                                        
                                        update = true;
                                    }
                                }

                                // Attribute changes, then the rename, then the move are each
                                // committed separately. A failure in a later step therefore leaves
                                // the earlier ones applied.
                                if (update)
                                {
                                    de.CommitChanges();
                                }

                                // A converter that returns null for the new cn skips the rename.
                                if (rename != null) //If the CN Value has changed
                                {
                                    de.Rename("cn=" + EscapeRdnValue(DataSchemaTypeConverter.ConvertTo<string>(rename)));
                                    de.CommitChanges();
                                }

                                if (move != null) //If the Organizational Field Value has changed
                                {
                                    // The new parent path is the root path combined with the
                                    // converted OU value.
                                    de.MoveTo(DataSourceReader.GetDirectoryEntry(ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, move as string)));
                                    de.CommitChanges();
                                }
                            }

                            Automation?.AfterUpdateItem(this, dataCompareItem, entryId);
                        }

						ClearSyncStatus(item);
                    }
                    catch (SystemException ex)
                    {
						HandleError(status, ex);
                    }
                    finally
                    {
                        status.Progress(items.Count, ++progress);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each entry by its target identifier through its parent's Children collection; no
        /// CommitChanges call follows.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var progress = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var dataCompareItem = new DataCompareItemInvariant(item);
                                                
                        var entryId = dataCompareItem.GetTargetIdentifier<string>();

                        Automation?.BeforeDeleteItem(this, dataCompareItem, entryId);

                        if (dataCompareItem.Sync)
                        {
                            using (var de = DataSourceReader.GetDirectoryEntry(entryId))
                            {
                                de.Parent.Children.Remove(de);
                            }

                            Automation?.AfterDeleteItem(this, dataCompareItem, entryId);
                        }

						ClearSyncStatus(item);
                    }
                    catch (SystemException ex)
                    {
						HandleError(status, ex);
                    }
                    finally
                    {
                        status.Progress(items.Count, ++progress);
                    }
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // A reader of any other type makes the whole call do nothing.
            DataSourceReader = reader as ActiveDirectoryDataSourceReader;

            if (DataSourceReader == null)
                return;

            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            // Duplicate display names make ToDictionary throw before any item is written.
            AttributeInfo = DataSourceReader.Attributes.ToDictionary(k => k.DisplayName);

            // Adds run before updates and updates before deletes. Null lists are skipped, and each
            // phase starts only if processing may continue.
            if (addItems != null && status.ContinueProcessing)
            {
                AddItems(addItems, status);
            }

            if (updateItems != null && status.ContinueProcessing)
            {
                UpdateItems(updateItems, status);
            }

            if (deleteItems != null && status.ContinueProcessing)
            {
                DeleteItems(deleteItems, status);
            }
        }

		/// <summary>
		/// DirectoryServicesCOMException is logged with its extended error code and message; other
		/// exceptions are logged with their Message. With FailOnError the exception is rethrown
		/// instead, which ends the batch after the finally block reports progress.
		/// </summary>
		private static void HandleError(IDataSynchronizationStatus status, Exception e)
		{
			var ex = e as DirectoryServicesCOMException;

			if (ex != null)
			{
				if (!status.FailOnError)
				{
					status.LogMessage($"({ex.ExtendedError}) {ex.ExtendedErrorMessage}");
				}

				if (status.FailOnError)
					throw ex;
			}
			else
			{
				if (!status.FailOnError)
				{
					status.LogMessage(e.Message);
				}

				if (status.FailOnError)
					throw e;
			}
		}

		/// <summary>
		/// Adds the user to each group that is in targetGroups but not in sourceGroups, and removes
		/// the user from each group in sourceGroups but not in targetGroups. For example, source
		/// {A, B} and target {B, C} add the user to C and remove them from A. Except compares names
		/// by exact case.
		/// </summary>
		private void UpdateMemberGroups(string userDN, string[] sourceGroups, string[] targetGroups, IActiveDirectoryValueParserContext context, IActiveDirectoryValueParser converter, IDataSynchronizationStatus status)
		{
			// Treats null lists as empty, so a create passes only additions.
			sourceGroups = sourceGroups ?? new string[0];
			targetGroups = targetGroups ?? new string[0];

			foreach (var targetGroup in targetGroups.Except(sourceGroups))
			{
				// The converter turns a group value into a DN; a null result is logged and that
				// group is skipped.
				var memberOf = converter.ConvertValue(context, targetGroup) as string;

				if (memberOf == null)
				{
					status.LogMessage("Lookup of Group DN for '" + targetGroup + "' failed for user " + userDN + ".");
					continue;
				}

				string ldapMember = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, memberOf);

				
				using (var group = DataSourceReader.GetDirectoryEntry(ldapMember))
				{
					// Membership is changed on the group's member attribute, which Active
					// Directory reflects in the user's memberOf.
					group.Properties["member"].Add(userDN);
					group.CommitChanges();
				}
			}

			foreach (var sourceGroup in sourceGroups.Except(targetGroups))
			{
				var memberOf = converter.ConvertValue(context, sourceGroup) as string;

				if (memberOf == null)
				{
					status.LogMessage("Lookup of Group DN for '" + sourceGroup + "' failed for user " + userDN + ".");
					continue;
				}

				string ldapMember = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, memberOf);

				using (var group = DataSourceReader.GetDirectoryEntry(ldapMember))
				{
					// Removes the user's DN from the group's member attribute and commits the
					// group right away.
					group.Properties["member"].Remove(userDN);
					group.CommitChanges();
				}
			}
		}
	}
}
