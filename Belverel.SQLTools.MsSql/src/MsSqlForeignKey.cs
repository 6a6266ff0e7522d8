/*
 * Generates SQL Server T-SQL for a foreign key constraint: guarded create and drop scripts, plus
 * enable and disable statements. Each script is built in a StringBuilder from the base class's
 * table, owner, column and flag properties. Every script reads the overridden Name, so when key
 * names are ignored while building a compare script, all four use one fixed constraint name.
 * Create and drop pass their text through AppendGo, while enable and disable return it unchanged.
 */
using System.Text;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlForeignKey : SqlForeignKey
    {
        public override string Name
        {
            get
            {
                // Both flags must be true. The placeholder then replaces the real name, so keys
                // that differ only in name produce identical script text.
                if (this.Ignore_Key_Names && this.Creating_Compare_Script) {
                    return "FKEY_NAME";
                }

                return base.Name;
            }
            set {
                base.Name = value;
            }
        }

        public MsSqlForeignKey(SqlTable table, int id, string name)
            : base(table as SqlTable, id, name)
        {
        }

        public override string ScriptCreate()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'[{0}]') AND OBJECTPROPERTY(id, N'IsForeignKey') = 1)\n", this.Name);
            sb.AppendFormat("ALTER TABLE [{0}].[{1}] ", this.PrimaryKeyTableOwner, this.PrimaryKeyTable);

            // WITH NOCHECK is added only outside the name-ignoring compare case and only when
            // CheckExisting is false. For example, Ignore_Key_Names true, Creating_Compare_Script
            // false and CheckExisting false still add it.
            if (!this.Ignore_Key_Names || !this.Creating_Compare_Script) {
                if (!this.CheckExisting) {
                    sb.Append("WITH NOCHECK ");
                }
            }

            sb.AppendFormat("ADD CONSTRAINT [{0}] ", this.Name);
            sb.AppendFormat("FOREIGN KEY ([{0}]) ", this.PrimaryKeyColumn);
            sb.AppendFormat("REFERENCES [{0}].[{1}] ([{2}]) ", this.ForeignKeyTableOwner, this.ForeignKeyTable, this.ForeignKeyColumn);
           
            if (this.CascadeDelete)
                sb.Append("ON DELETE CASCADE ");

            if (this.CascadeUpdate)
                sb.Append("ON UPDATE CASCADE ");

            // The clause is written when the flag is false, the inverse of its name.
            if (!this.EnforceForReplication)
                sb.AppendFormat("NOT FOR REPLICATION ");

            return this.AppendGo(sb.ToString());
        }

        public override string ScriptDrop()
        {
            var sb = new StringBuilder();
            // The existence guard makes the script skip the ALTER when no such constraint exists.
            sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsConstraint') = 1)\n", this.Name);
            sb.AppendFormat("ALTER TABLE [{0}].[{1}] ", this.PrimaryKeyTableOwner, this.PrimaryKeyTable);
            sb.AppendFormat("DROP CONSTRAINT [{0}]\n", this.Name);
            return this.AppendGo(sb.ToString());
        }

        public override string ScriptEnable()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("ALTER TABLE [{0}].[{1}] ", this.PrimaryKeyTableOwner, this.PrimaryKeyTable);
            // WITH CHECK makes SQL Server revalidate existing rows as it re-enables the
            // constraint.
            sb.AppendFormat("WITH CHECK CHECK CONSTRAINT [{0}]\n", this.Name);
            return sb.ToString();
        }

        public override string ScriptDisable()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("ALTER TABLE [{0}].[{1}] ", this.PrimaryKeyTableOwner, this.PrimaryKeyTable);
            // Turns off checking of later writes while keeping the constraint defined.
            sb.AppendFormat("NOCHECK CONSTRAINT [{0}]\n", this.Name);
            return sb.ToString();
        }
    }
}
