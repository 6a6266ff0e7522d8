/*
 * Describes a fixed relational schema as plain data: a list of table definitions, each with its
 * columns (name, data type, length, nullability, identity, primary-key flag, default) and its
 * indexes and constraints. The constructor fills the list with twenty-one tables in a set order,
 * so every new instance starts with the same complete definition, and nothing here reads or writes
 * a database. Every table declares exactly one clustered, unique primary-key constraint, and on
 * every table except ProjectAbort and Change that key is an identity column named ID. Every
 * ProjectID and StepID column is Integer, and every InstanceID-style column is BigInteger.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.DbSchema
{
    /// <summary>
    /// Holds the whole definition as one mutable collection with no lookup helpers, so finding a
    /// table means scanning Tables and comparing Name. Table names are distinct in the list as
    /// built. Code that adds tables should keep them distinct, because nothing in this class checks
    /// for a repeated Name. Column names are distinct within each table, and index entries refer to
    /// columns only by those names.
    /// </summary>
    public class DbSchemaDefinition
    {
        
        /// <summary>
        /// Exposed as an IList, so every caller shares the one list the constructor filled, and any
        /// Add, Remove or reordering through it changes this definition for all holders. Only this
        /// class and its subclasses can assign a different list. Entries appear in the order of the
        /// Add calls below, with ProjectAbort first and StoreTableColumns last.
        /// </summary>
        public IList<DbSchemaTable> Tables { get; protected set; }

        /// <summary>
        /// Builds the whole schema eagerly, one Tables.Add per table, with each table's Columns and
        /// Indexes given as arrays whose order is the order written here. Index entries name their
        /// columns by string and have no link to the column objects. Renaming a column therefore
        /// means editing every index entry that lists the old name, or the two will disagree.
        /// </summary>
        public DbSchemaDefinition()
        {
            // The list must exist before the first Add. An auto-property starts as null, and
            // calling Add on it would throw a NullReferenceException.
            Tables = new List<DbSchemaTable>();

            // ProjectAbort keys each row by InstanceID alone, so a given instance number can
            // appear at most once. The key is not an identity, so whoever inserts must supply the
            // InstanceID value. Expires defaults to the current date and time when omitted. The
            // Expires columns in StepStatistics, StepChangeSets, Logs and Instance have no default
            // and must always be given.
            Tables.Add(new DbSchemaTable()
            {
                Name = "ProjectAbort",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Marked PrimaryKey here on the column and again through the constraint
                        // entry in Indexes. The two declarations are separate pieces of data and
                        // must be kept in step, for example if the key is moved or widened. Every
                        // table in this definition repeats this pairing for its key column.
                        Name = "InstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Expires",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Key constraint: clustered, unique and primary on the single column
                        // InstanceID. Every table in this definition ends its Indexes array with
                        // an entry of this shape. The key column differs only in naming:
                        // InstanceID here, UID in Change, and ID in all the rest.
                        Type = DbSchemaTableColumnIndexType.Constraint,
                        Clustered = true,
                        PrimaryKey = true,
                        Unique = true,
                        Columns = new[]
                        {
                            "InstanceID"
                        }
                    }
                }
            });
            // Change holds rows identified by a UniqueIdentifier whose default is
            // NewUniqueIdentifier, plus a required LastChange timestamp that defaults to now. An
            // insert that names neither column still yields a complete row. This is one of only
            // two tables whose key is not an identity ID.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Change",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Primary key with NewUniqueIdentifier as its default, so a value can be
                        // produced at insert time without the caller providing one. The QID
                        // columns in Queue, QueueFailures and Triggers share the UniqueIdentifier
                        // type but are nullable and carry no default.
                        Name = "UID",
                        Type = DbSchemaColumnDataType.UniqueIdentifier,
                        NotNull = true,
                        PrimaryKey = true,
                        Default = DbSchemaColumnDefault.NewUniqueIdentifier
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastChange",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered unique primary key on UID. It is the only key constraint in
                        // this definition whose column is a UniqueIdentifier rather than an
                        // Integer or BigInteger.
                        Type = DbSchemaTableColumnIndexType.Constraint,
                        Clustered = true,
                        PrimaryKey = true,
                        Unique = true,
                        Columns = new[]
                        {
                            "UID"
                        }
                    }
                }
            });
            // Projects is one of the widest tables here. Beyond the identity ID it holds SortOrder
            // (defaulting to One), an optional GroupName and DashboardID, a required Name, three
            // Text columns, Status and StartMode integers defaulting to Zero, audit stamps,
            // last-run columns and a Boolean Enabled that defaults to One. Created is required and
            // defaults to now, while Updated and UpdatedBy are nullable. A newly inserted project
            // therefore has no update stamp until a later write sets one.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Projects",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer key. Its width matches every ProjectID column elsewhere
                        // in this definition. Widening it to BigInteger would leave those columns
                        // narrower than the values they may be asked to hold.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SortOrder",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.One
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "GroupName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "DashboardID",
                        Type = DbSchemaColumnDataType.Integer
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content1",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content2",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "Credentials",
                       Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Status",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StartMode",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CreatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "UpdatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastInstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastSuccessfulRun",
                        Type = DbSchemaColumnDataType.DateTime,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastRun",
                        Type = DbSchemaColumnDataType.DateTime,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Enabled",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.One
                    },
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // This is the only index on Projects. GroupName, DashboardID and Name get
                        // no index. Name is not declared unique, so two projects may share a name
                        // under this definition.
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
            // Groups holds a required Name of up to 255 characters and a free-text Description.
            // Name has the same 255 length as Projects.GroupName, so any group name stored here
            // fits that column without truncation.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Groups",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key. It has the same shape as the ID columns of
                        // Projects, Dashboards, Users and the other Integer-keyed tables.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Description",
                        Type = DbSchemaColumnDataType.Text
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only. Name is neither indexed nor unique, so
                        // duplicate group names are allowed by this definition.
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
            // Dashboards has the same ID, Name and Description columns as Groups and adds
            // DefaultView, a required Integer that defaults to Zero. Projects.DashboardID is a
            // nullable Integer, the same width as this table's ID.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Dashboards",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key, the same width as the nullable DashboardID
                        // column in Projects.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Description",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "DefaultView",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only; Dashboards declares no other index.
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
            // Users holds account rows: a required Name and LogonName, an optional email, a
            // sign-in token of up to 255 characters and a hash of up to 100, and integer flags
            // defaulting to Zero. LogonName is unique through its own index, while Name may
            // repeat. LockCount defaults to Zero and LockUntil is nullable, so a new user starts
            // with a count of 0 and no lock end time. Created and Updated are both required and
            // default to now, unlike Projects, where Updated may be null.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Users",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key. Because the unique index below covers
                        // LogonName, a user can be found either by this ID or by logon name
                        // through a declared index.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LogonName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "EmailAddress",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SignInToken",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SignInHash",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 100,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SignInChangePassword",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LockCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LockUntil",
                        Type = DbSchemaColumnDataType.DateTime,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastLoggedIn",
                        Type = DbSchemaColumnDataType.DateTime,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Role",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Options",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Type",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Enabled",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.One
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Unique, non-clustered index on LogonName, declaring that no two users
                        // share a logon name. It is listed before the key constraint. It is one of
                        // three unique entries of type Index in this definition; the others are on
                        // Configuration.Name and StoreTables.Name.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Unique = true,
                        Columns = new[]
                        {
                            "LogonName"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // StepStatistics has required InstanceID, ProjectID and StepID columns. It has
            // StartTime and EndTime, both defaulting to now, and six Integer counters (source,
            // target, add, update, delete, result) that each default to Zero. Expires is required
            // with no default. An insert that gives only InstanceID, ProjectID, StepID and Expires
            // gets all six counters at 0 and StartTime equal to EndTime.
            Tables.Add(new DbSchemaTable()
            {
                Name = "StepStatistics",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // BigInteger identity key. It is one of six BigInteger identity keys in
                        // this definition; the others belong to StepChangeSets, Logs, Instance,
                        // Queue and QueueFailures.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "InstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StepID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StartTime",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "EndTime",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SourceCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TargetCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TotalAddCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TotalUpdateCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TotalDeleteCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Result",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Expires",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Three single-column, non-unique indexes, on ProjectID, StepID and
                        // Expires, come before the key. InstanceID is required but has no index
                        // here, unlike in Logs. A new query pattern on another column would need
                        // its own entry in this array to be backed by an index.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "ProjectID"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "StepID"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "Expires"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // Steps holds rows grouped by ProjectID. Each row has a required SortOrder, a Name,
            // two Text columns, a required Type string of up to 255 characters, a RunCondition,
            // configuration text, a DependencyName of up to 50 characters, a RetryCount, and
            // Booleans SaveQueueFailure (default Zero) and Enabled (default One). It also has
            // audit and last-run columns. SortOrder has no default, so inserts must supply it,
            // unlike Projects.SortOrder, which defaults to One.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Steps",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer key. Its width matches the StepID columns in
                        // StepStatistics, StepChangeSets, StepHistory and Logs.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SortOrder",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content1",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content2",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Status",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Type",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RunCondition",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ConfigurationData",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "DependencyName",
                       Type = DbSchemaColumnDataType.VarString,
                       Length = 50
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RetryCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SaveQueueFailure",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Enabled",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.One
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CreatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "UpdatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastInstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastSuccessfulRun",
                        Type = DbSchemaColumnDataType.DateTime,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastRun",
                        Type = DbSchemaColumnDataType.DateTime,
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Non-unique index on ProjectID, placed before the key, so many steps of
                        // one project share one index value. Nothing declares SortOrder unique
                        // within a project. For example, two steps of project 7 may both carry
                        // SortOrder 1.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "ProjectID"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // Services rows have a required AgentName of up to 100 characters and a required
            // ServiceName of up to 50. They have optional DependencyName, MachineName (up to 300),
            // VersionString and RunningAs strings, StartMode and Status integers defaulting to
            // Zero, nullable StartedAt and CheckPointAt times, and TotalWorkers and TotalRunning
            // counts that default to Zero. No uniqueness is declared on AgentName, ServiceName or
            // MachineName, so the same combination may occur on several rows.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Services",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key. It is the only column in Services with a
                        // declared index.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "AgentName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 100,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ServiceName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 50,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "DependencyName",
                       Type = DbSchemaColumnDataType.VarString,
                       Length = 50,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "MachineName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 300,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "VersionString",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 50
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StartMode",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Status",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StartedAt",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CheckPointAt",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RunningAs",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TotalWorkers",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TotalRunning",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only; Services declares no secondary index.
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
            // StepChangeSets holds one Data value per row, tagged with required InstanceID,
            // ProjectID and StepID numbers; Data itself may be null. Data is typed Blob, and it is
            // the only Blob column in this definition; the Data columns of Queue and QueueFailures
            // are Text. Expires is required with no default. Unlike StepStatistics, Logs and
            // Instance, this table has no index on Expires.
            Tables.Add(new DbSchemaTable()
            {
                Name = "StepChangeSets",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // BigInteger identity primary key.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "InstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StepID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Data",
                        Type = DbSchemaColumnDataType.Blob
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Expires",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true
                    },
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only. InstanceID, ProjectID, StepID and Expires
                        // have no declared index on this table.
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
            // Registry rows have a required Name of up to 255 characters, a Text Description and
            // Configuration, and a required DataType string of up to 500 characters. That is the
            // longest VarString here after Logs.Message at 1024. The table also has the Created,
            // CreatedBy, Updated and UpdatedBy audit columns, with only Created defaulting to now.
            // Name is required but not declared unique.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Registry",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Description",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "DataType",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 500,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Configuration",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CreatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "UpdatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only; Registry declares no index on Name.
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
            // StepHistory repeats most Steps columns in the same order. It adds StepID and
            // Version, a required Integer that defaults to Zero. It leaves out Steps' Status,
            // LastInstanceID, LastSuccessfulRun and LastRun. A Steps row copied here column for
            // column would drop those four values and need StepID supplied. The key is a separate
            // Integer identity, not StepID.
            Tables.Add(new DbSchemaTable()
            {
                Name = "StepHistory",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer key, independent of StepID. Several rows may carry the
                        // same StepID, for example versions 0, 1 and 2 of step 12. Nothing here
                        // declares the pair of StepID and Version unique.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StepID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Version",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SortOrder",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content1",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content2",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Type",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RunCondition",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ConfigurationData",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "DependencyName",
                       Type = DbSchemaColumnDataType.VarString,
                       Length = 50
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RetryCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SaveQueueFailure",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Enabled",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.One
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CreatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "UpdatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only. Unlike Steps, this table has no index on
                        // ProjectID, and none on StepID either.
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
            // Logs holds message rows whose InstanceID, ProjectID and StepID are all optional, so
            // an entry need not name any instance, project or step. StepStatistics requires those
            // same three columns. StartTime is required and defaults to now, while EndTime may be
            // null. Category is capped at 255 characters and Message at 1024, while Trace is Text.
            // Severity defaults to Zero, and Expires is required with no default.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Logs",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // BigInteger identity primary key.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "InstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StepID",
                        Type = DbSchemaColumnDataType.Integer,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Category",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StartTime",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "EndTime",
                       Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Severity",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Message",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 1024
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "Trace",
                       Type = DbSchemaColumnDataType.Text,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Expires",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Non-unique indexes on InstanceID, StartTime and Expires come before the
                        // key. ProjectID and StepID are not indexed on this table, even though
                        // StepStatistics indexes both.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "InstanceID"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "StartTime"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "Expires"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // Instance rows have a BigInteger identity ID, a required ParentInstanceID with no
            // default, and a required ProjectID. StartTime defaults to now, EndTime is nullable,
            // Result defaults to Zero, and Expires is required with no default. Every insert must
            // therefore supply ParentInstanceID, ProjectID and Expires. This differs from Queue,
            // where ParentInstanceID defaults to Zero.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Instance",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // BigInteger identity key. Every InstanceID, ParentInstanceID and
                        // LastInstanceID column in the other tables is BigInteger as well, so
                        // values of this key fit them.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ParentInstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StartTime",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "EndTime",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Result",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Expires",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // ProjectID and Expires get plain single-column indexes. The StartTime
                        // index also lists Include columns ID, ProjectID, EndTime and Result; it
                        // is the only Include list in this definition. In the usual sense of
                        // included columns on a non-clustered index, a read filtered by StartTime
                        // that needs only those five columns can be answered from this index. A
                        // read that adds another column would lose that.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "ProjectID"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "Expires"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "StartTime"
                        },
                        Include = new[]
                        {
                            "ID",
                            "ProjectID",
                            "EndTime",
                            "Result"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // Queue rows have a BigInteger identity ID, an optional QID, and ParentInstanceID,
            // InstanceID and ProjectID that each default to Zero. They have a required QueueName
            // of up to 50 characters, optional DependencyName, BranchName and Name strings, Text
            // columns Data, Context, State and StatusMessage, and timing columns. An insert giving
            // only QueueName yields a complete row: the three numbers are 0, QueueTime is now,
            // PopTime is null, and SleepTime, RetryCount and Status are 0.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Queue",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // BigInteger identity primary key.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QID",
                        Type = DbSchemaColumnDataType.UniqueIdentifier,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ParentInstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "InstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QueueName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 50,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "DependencyName",
                       Type = DbSchemaColumnDataType.VarString,
                       Length = 50,
                    },
                    new DbSchemaTableColumn()
                    {
                       Name = "BranchName",
                       Type = DbSchemaColumnDataType.VarString,
                       Length = 100,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Data",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Context",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "State",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QueueTime",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "PopTime",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SleepTime",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RetryCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Status",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StatusMessage",
                        Type = DbSchemaColumnDataType.Text
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only. QueueName, Status, QueueTime and QID have no
                        // declared index on this table.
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
            // QueueFailures has Queue's columns in the same order, with two differences. It has no
            // BranchName, and its ParentInstanceID, InstanceID and ProjectID are required with no
            // default. A row shaped like a Queue row must give those three numbers explicitly
            // here, where Queue would fall back to Zero, and a BranchName value has no column to
            // go into.
            Tables.Add(new DbSchemaTable()
            {
                Name = "QueueFailures",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Its own BigInteger identity key, separate from Queue.ID. A row's ID here
                        // need not match any ID in Queue; QID is the one UniqueIdentifier column
                        // that both tables have.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QID",
                        Type = DbSchemaColumnDataType.UniqueIdentifier,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ParentInstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "InstanceID",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QueueName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 50,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                      Name = "DependencyName",
                      Type = DbSchemaColumnDataType.VarString,
                      Length = 50,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Data",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Context",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "State",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QueueTime",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "PopTime",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SleepTime",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "RetryCount",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Status",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StatusMessage",
                        Type = DbSchemaColumnDataType.Text
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only; like Queue, this table declares no secondary
                        // index.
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
            // ProjectTriggers pairs a required ProjectID with a required TriggerID, both Integer,
            // and adds Created (defaulting to now) and an optional CreatedBy. A unique constraint
            // governs the pair, while the primary key is a separate identity ID.
            Tables.Add(new DbSchemaTable()
            {
                Name = "ProjectTriggers",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key. It does not make the pair constraint below
                        // redundant, since two rows with different IDs could otherwise hold the
                        // same pair.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ProjectID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TriggerID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CreatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Unique constraint over ProjectID then TriggerID; it is neither clustered
                        // nor primary. It is the only index entry in this definition that names
                        // more than one column. For example, project 5 may be paired with triggers
                        // 9 and 10, but a second row pairing 5 with 9 breaks the constraint.
                        // ProjectID is the leading column.
                        Type = DbSchemaTableColumnIndexType.Constraint,
                        Unique = true,
                        Columns = new[]
                        {
                            "ProjectID",
                            "TriggerID"
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // Configuration holds named settings. Each has a required Name of up to 50 characters,
            // a Type defaulting to Zero, an optional Description of up to 255 characters and a
            // Text Value that may be null. The unique index on Name allows at most one row per
            // setting name.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Configuration",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Type",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 50,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Description",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Value",
                        Type = DbSchemaColumnDataType.Text,
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Unique non-clustered index on Name. A second row with an existing Name
                        // violates it, so changing a setting means updating its row rather than
                        // adding another.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Unique = true,
                        Columns = new[]
                        {
                            "Name",
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // Triggers rows have a nullable QID with no default, a required Name and Type of up to
            // 255 characters, Text Content1 and ConfigurationData, an optional DependencyName, and
            // a Status defaulting to Zero. They also have a nullable LastRun, two required
            // BigInteger values CurrentValue and PreviousValue that each default to Zero, and the
            // usual audit columns. A freshly inserted trigger has both values at 0 and no LastRun.
            Tables.Add(new DbSchemaTable()
            {
                Name = "Triggers",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer key, the same width as ProjectTriggers.TriggerID.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "QID",
                        Type = DbSchemaColumnDataType.UniqueIdentifier
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content1",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Type",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ConfigurationData",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "DependencyName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 50
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Status",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastRun",
                        Type = DbSchemaColumnDataType.DateTime,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CurrentValue",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "PreviousValue",
                        Type = DbSchemaColumnDataType.BigInteger,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "CreatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "UpdatedBy",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    }
                },
                Indexes = new[] {
                    new DbSchemaTableColumnIndex()
                    {
                        // Clustered primary key only. Name is not declared unique here, unlike
                        // Configuration.Name and StoreTables.Name.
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
            // StoreTables rows have a required Name and TableName of up to 255 characters, Text
            // Content1, ObjectType and SecurityMode integers defaulting to Zero, an optional Hash
            // of up to 255 characters and a nullable LastSync. Created and Updated are both
            // required and default to now. Name is unique but TableName is not, so two rows may
            // carry the same TableName under different Names.
            Tables.Add(new DbSchemaTable()
            {
                Name = "StoreTables",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer key, the same width as StoreTableColumns.StoreTableID.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "TableName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Content1",
                        Type = DbSchemaColumnDataType.Text
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ObjectType",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SecurityMode",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Hash",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "LastSync",
                        Type = DbSchemaColumnDataType.DateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Created",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Updated",
                        Type = DbSchemaColumnDataType.DateTime,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.CurrentDateTime
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Unique non-clustered index on Name alone; TableName gets no index.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Unique = true,
                        Columns = new[]
                        {
                            "Name",
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
            // StoreTableColumns rows carry a required StoreTableID, a SortOrder defaulting to
            // Zero, a required Name and DataType of up to 255 characters, and optional DisplayName
            // and ValueTransform. They also have a Length defaulting to Zero and three Boolean
            // flags, AllowNull, IsUnique and IsSystem, each defaulting to Zero. Neither
            // StoreTableID with Name nor StoreTableID with SortOrder is declared unique, so one
            // StoreTableID may list the same Name twice.
            Tables.Add(new DbSchemaTable()
            {
                Name = "StoreTableColumns",
                Columns = new[]
                {
                    new DbSchemaTableColumn()
                    {
                        // Identity Integer primary key.
                        Name = "ID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Identity = true,
                        PrimaryKey = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "StoreTableID",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "SortOrder",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Name",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "DisplayName",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "ValueTransform",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "DataType",
                        Type = DbSchemaColumnDataType.VarString,
                        Length = 255,
                        NotNull = true
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "Length",
                        Type = DbSchemaColumnDataType.Integer,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "AllowNull",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "IsUnique",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    },
                    new DbSchemaTableColumn()
                    {
                        Name = "IsSystem",
                        Type = DbSchemaColumnDataType.Boolean,
                        NotNull = true,
                        Default = DbSchemaColumnDefault.Zero
                    }
                },
                Indexes = new[]
                {
                    new DbSchemaTableColumnIndex()
                    {
                        // Non-unique index on StoreTableID, placed before the clustered key, so
                        // the rows sharing one StoreTableID can be found through it. It is the
                        // last index of the last table the constructor adds.
                        Type = DbSchemaTableColumnIndexType.Index,
                        Columns = new[]
                        {
                            "StoreTableID",
                        }
                    },
                    new DbSchemaTableColumnIndex()
                    {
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
