/*
 * Models one source object, either a database object or a web service type, as an entity with
 * columns, identifiers, methods, properties and actions. Identifiers, and the Title and
 * DefaultAction entries in Properties, are derived from the IsKey, IsTitle and IsDefault flags on
 * columns and actions. The two Recalculate methods rebuild these derived values. Nothing here
 * tracks the flags, so after any of them changes the matching Recalculate method must be called
 * again.
 */
using System;
using System.Collections.Generic;

namespace Belverel.BDC.Common
{
    public class Entity
    {
        /// <summary>
        /// The kind of source behind the entity. EntityAdapter sets Database for schema objects and
        /// WebService for reflected types.
        /// </summary>
        public enum EntitySystemType : int
        {
            Database = 0,
            WebService = 1,
            Unknown = 2
        }

        private string _name;
        private string _sourceObjectName;
        
        private string _datasourceName;
        /// <summary>
        /// The array form of the datasource name. The type-based adapter fills it with the type
        /// name followed by [].
        /// </summary>
        private string _datasourceNameArray;

        private EntitySystemType _systemType;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string SourceObjectName
        {
            get { return _sourceObjectName; }
            set { _sourceObjectName = value; }
        }

        public EntitySystemType SystemType
        {
            get { return _systemType; }
            set { _systemType = value; }
        }

        /// <summary>
        /// These public fields are initialised per instance, so each entity starts with its own
        /// empty lists.
        /// </summary>
        public EntityColumnList Columns = new EntityColumnList();
        public MethodList Methods = new MethodList();
        /// <summary>
        /// When filled by RecalculateIdentifiers, this list holds the same column objects as
        /// Columns, so edits to a key column show in both.
        /// </summary>
        public EntityColumnList Identifiers = new EntityColumnList();
        public PropertyList Properties = new PropertyList();
        public ActionList Actions = new ActionList();

        public string DatasourceName
        {
            get { return _datasourceName; }
            set { _datasourceName = value; }
        }

        public string DatasourceNameArray
        {
            get { return _datasourceNameArray; }
            set { _datasourceNameArray = value; }
        }

        public Entity()
        {
        }

        /// <summary>
        /// Clears and refills Identifiers in column order with each column whose IsKey is set. If
        /// no column is a key, the list ends empty.
        /// </summary>
        public void RecalculateIdentifiers()
        {
            Identifiers.Clear();

            foreach (EntityColumn c in Columns)
            {
                if (c.IsKey)
                {
                    Identifiers.Add(c);
                }
            }
        }

        /// <summary>
        /// Only the first column with IsTitle and the first action with IsDefault count. The
        /// DefaultAction property is added, updated to the action's Name, or removed to match. The
        /// Title property likewise takes the title column's OriginalName. For example, with no
        /// title column but an existing Title property, that property is removed; with a title
        /// column and no property, one is added with type System.String.
        /// </summary>
        public void RecalculateProperties()
        {
            EntityColumn theTitle = null;
            Action theAction = null;

            foreach (EntityColumn c in Columns)
            {
                if (c.IsTitle)
                {
                    theTitle = c;
                    break;
                }
            }

            foreach (Action a in Actions)
            {
                if (a.IsDefault)
                {
                    theAction = a;
                    break;
                }
            }

            // The code treats a null result from the name indexer as meaning no DefaultAction
            // property exists yet.
            Property p = Properties["DefaultAction"];

            if (theAction == null && p != null)
            {
                Properties.Remove(p);
            }

            if (theAction != null)
            {
                if (p != null)
                {
                    p.Value = theAction.Name;
                }
                else
                {
                    Properties.Add(new Property("DefaultAction", typeof (String).FullName, theAction.Name));
                }
            }

            // hasTitle ends true both when an existing Title was updated and when it was removed.
            // The add below therefore runs only when no Title property existed.
            bool hasTitle = false;
            foreach (Property c in Properties)
            {
                if (c.Name == "Title")
                {
                    if (theTitle != null)
                    {
                        hasTitle = true;
                        c.Value = theTitle.OriginalName;
                        break;
                    }
                    else
                    {
                        if (theTitle == null)
                        {
                            hasTitle = true;
                            // The removal is followed at once by break, so the enumerator is never
                            // advanced over the changed list.
                            Properties.Remove(c);
                            break;
                        }
                    }
                }
            }

            if (!hasTitle)
            {
                if (theTitle != null)
                {
                    Properties.Add(new Property("Title", typeof (String).FullName, theTitle.OriginalName));
                }
            }
        }
    }
}
