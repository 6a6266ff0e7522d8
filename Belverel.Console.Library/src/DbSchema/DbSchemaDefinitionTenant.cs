/*
 * Defines the database schema for one table, Tenants, by filling the Tables list inherited from
 * DbSchemaDefinition in the constructor. Each column gives a name, a data type, a length for
 * VarString columns, and flags for NotNull, Identity and a default value. One index makes ID the
 * clustered, unique primary key. The columns hold each tenant's connection string, key references,
 * license state, Azure sign-in values and audit times, and AuthMode and Status are stored as plain
 * integers.
 */
using System.Collections.Generic;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.DbSchema
{
    public class DbSchemaDefinitionTenant : DbSchemaDefinition
    {
        public DbSchemaDefinitionTenant()
        {
            // Assigning a new list means the definition holds only the table added below, whatever
            // Tables held before.
            Tables = new List<DbSchemaTable>();

            // ID is a non-null identity column, so the database assigns it, and TID is required
            // and limited to 100 characters. LicenseStatus, AuthMode and Status default to zero
            // and UsageLimit defaults to one, all non-null, so an insert may omit them. Created
            // and Updated default to the current date and time. EncryptionKey is Text, so it has
            // no Length.
            Tables.Add(new DbSchemaTable
            {
                Name = "Tenants",
                Columns = new[]
                {
                    new DbSchemaTableColumn() { Name = "ID", Type = DbSchemaColumnDataType.Integer, NotNull = true, Identity = true },
                    new DbSchemaTableColumn() { Name = "TID", Type = DbSchemaColumnDataType.VarString, Length = 100, NotNull = true },
                    new DbSchemaTableColumn() { Name = "Name", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "SchemaName", Type = DbSchemaColumnDataType.VarString, Length = 20 },
                    new DbSchemaTableColumn() { Name = "DBConnectionString", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "OAuthSecretKey", Type = DbSchemaColumnDataType.VarString, Length = 500 },
                    new DbSchemaTableColumn() { Name = "EncryptionKey", Type = DbSchemaColumnDataType.Text },
                    new DbSchemaTableColumn() { Name = "CertificateThumbprint", Type = DbSchemaColumnDataType.VarString, Length = 500 },
                    new DbSchemaTableColumn() { Name = "LicenseKey", Type = DbSchemaColumnDataType.VarString, Length = 50 },
                    new DbSchemaTableColumn() { Name = "LicenseClientID", Type = DbSchemaColumnDataType.VarString, Length = 50 },
                    new DbSchemaTableColumn() { Name = "LicenseStatus", Type = DbSchemaColumnDataType.Integer, NotNull = true, Default = DbSchemaColumnDefault.Zero },
                    new DbSchemaTableColumn() { Name = "LicenseExpiryDateTime", Type = DbSchemaColumnDataType.DateTime },
                    new DbSchemaTableColumn() { Name = "LicenseActivationDateTime", Type = DbSchemaColumnDataType.DateTime },
                    new DbSchemaTableColumn() { Name = "LicenseActivationExpiryDateTime", Type = DbSchemaColumnDataType.DateTime },
                    new DbSchemaTableColumn() { Name = "UsageLimit", Type = DbSchemaColumnDataType.Integer, Default = DbSchemaColumnDefault.One, NotNull = true }, 
                    new DbSchemaTableColumn() { Name = "AuthMode", Type = DbSchemaColumnDataType.Integer, Default = DbSchemaColumnDefault.Zero, NotNull = true },
                    new DbSchemaTableColumn() { Name = "AzureAAD", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "AzureClientID", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "AzureTenantID", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "AzureClientSecret", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "AzureRedirectUrl", Type = DbSchemaColumnDataType.VarString, Length = 255 },
                    new DbSchemaTableColumn() { Name = "Created", Type = DbSchemaColumnDataType.DateTime, NotNull = true, Default = DbSchemaColumnDefault.CurrentDateTime },
                    new DbSchemaTableColumn() { Name = "Updated", Type = DbSchemaColumnDataType.DateTime, NotNull = true, Default = DbSchemaColumnDefault.CurrentDateTime },
                    new DbSchemaTableColumn() { Name = "Status", Type = DbSchemaColumnDataType.Integer, NotNull = true, Default = DbSchemaColumnDefault.Zero }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // A Constraint-type index with Clustered, PrimaryKey and Unique all set on
                        // the single ID column makes ID the table's clustered primary key.
                        Type = DbSchemaTableColumnIndexType.Constraint,
                        Clustered = true,
                        PrimaryKey = true,
                        Unique = true,
                        Columns = new[]
                        {
                            "ID"
                        }
                    }
                }
            });
        }
    }
}
