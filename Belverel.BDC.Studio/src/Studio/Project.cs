/*
 * Holds one design project and saves or loads it as XML through XmlSerializer. Its content is the
 * studio's database connection, the metadata LobConnection, entities, associations, design layout
 * and system properties. A static Current instance is shared across the studio and created lazily
 * with defaults. Lookup helpers search the lists by exact name. The sort helper reorders entities
 * so that an association's entity comes after its source entity, within a pass limit.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Belverel.BDC.Common;

namespace Belverel.BDC.Studio
{
    public class Project
    {
        #region Data Members
        private static Project _currentProject;
        /// <summary>
        /// Set to a default by the constructor and again after loading if still null.
        /// </summary>
        private LobConnection _LobConnection = null;
        private ConnectionObject _Connection;
        private List<Entity> _Entities;
        private List<Association> _Associations;
        private List<EntityLocation> _DesignView;
        private SystemProperties _SystemProperties;

        #endregion

        #region Properties

        /// <summary>
        /// Information about how the Metadata connects to the Database.
        /// </summary>
        public LobConnection LobConnection
        {
            get { return _LobConnection; }
            set { _LobConnection = value; }
        }


        /// <summary>
        /// Information about how Studio connects to the Database.
        /// </summary>
        public ConnectionObject Connection
        {
            get { return _Connection; }
            set { _Connection = value; }
        }

        public List<EntityLocation> DesignView
        {
            get { return _DesignView; }
            set { _DesignView = value; }
        }

        /// <summary>
        /// Created on first read, so callers get a list they can add to even when none was set or
        /// deserialized.
        /// </summary>
        public List<Entity> Entities
        {
            get
            {
                if (this._Entities == null)
                    this._Entities = new List<Entity>();
                return _Entities;
            }
            set { _Entities = value; }
        }

        public List<Association> Associations
        {
            get
            {
                if (this._Associations == null)
                    this._Associations = new List<Association>();
                return _Associations;
            }
            set { _Associations = value; }
        }

        public SystemProperties SystemProperties
        {
            get
            {
                return _SystemProperties;
            }
            set
            {
                _SystemProperties = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// XmlSerializer runs this constructor too, so a loaded project starts with the default
        /// LobConnection before the file's values are applied.
        /// </summary>
        public Project()
        {
            this.LobConnection = LobConnection.DefaultLobConnection();
        }

        /// <summary>
        /// Deletes any existing file and writes a fresh one; serialization errors surface as
        /// exceptions, so the method only ever returns true.
        /// </summary>
        public bool Save(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            XmlSerializer ser = new XmlSerializer(typeof(Project));
            using (FileStream strm = File.Create(fileName))
            {
                ser.Serialize(strm, this);
            }

            return true;
        }

        /// <summary>
        /// Returns null when the file does not exist. After deserializing, it initializes the
        /// stored connection and substitutes the default LobConnection if the file left it null.
        /// </summary>
        public static Project Load(string fileName)
        {
            if (File.Exists(fileName))
            {
                Project p = Project.LoadProject(fileName);

                if (p.Connection != null)
                {
                    p.Connection.Initialize();
                }

                if (p.LobConnection == null)
                {
                    p.LobConnection = LobConnection.DefaultLobConnection();
                }

                return p;
            }
            else
            {
                return null;
            }
        }

        private static Project LoadProject(string fileName)
        {
            XmlSerializer ser = new XmlSerializer(typeof(Project));
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are refused and no resolver is set, so reading the project file neither expands
            // DTD entities nor fetches external resources.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            // FileShare.ReadWrite lets the file be opened even while another handle has it open
            // for writing.
            using (FileStream strm = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (XmlReader reader = XmlReader.Create(strm, settings))
            {
                return (Project)ser.Deserialize(reader);
            }
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// The first read creates an empty project with defaults; setting null makes the next read
        /// create a fresh one.
        /// </summary>
        public static Project Current
        {
            get
            {
                if (_currentProject == null)
                {
                    _currentProject = new Project();
                }
                return _currentProject;
            }
            set
            {
                _currentProject = value;
            }
        }
        #endregion

        #region Worker Methods

        /// <summary>
        /// Linear, case-sensitive match on Name; returns the first match or null.
        /// </summary>
        public Entity GetEntity(string name)
        {
            foreach (Entity e in this.Entities)
            {
                if (e.Name == name)
                {
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// Get an Entity Method by its name
        /// </summary>
        public Method GetEntityMethod(Entity entity, string name)
        {
            // Searches only the passed entity's methods, case-sensitively; null when none matches.
            foreach (Method m in entity.Methods)
            {
                if (m.Name == name)
                {
                    return m;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a Navigation Method 
        /// </summary>
        public Association GetAssociation(string name)
        {
            foreach (Association ma in Associations)
            {
                if (ma.Name == name)
                {
                    return ma;
                }
            }

            return null;
        }

        /// <summary>
        /// Get Navigation Methods for an Entity
        /// </summary>
        public AssociationList GetAssociations(Entity e)
        {
            // Compares entity names rather than references, and reads the associations of
            // Project.Current.
            AssociationList alist = new AssociationList();

            foreach (Association a in Project.Current.Associations)
            {
                if (a.Entity.Name == e.Name)
                {
                    alist.Add(a);
                }
            }

            return alist;
        }

        /// <summary>
        /// Remove Associations for an Entity
        /// </summary>
        public void RemoveAssociations(Entity e)
        {
            // Removing from a list inside its foreach would throw, so each pass removes one
            // matching association, breaks and starts over. The loop ends on the first pass that
            // removes nothing. A match is any association whose Entity or SourceEntity has the
            // entity's name.
            bool done = false;

            do
            {
                done = false;

                foreach (Association a in Associations)
                {
                    if (a.Entity.Name == e.Name)
                    {
                        Associations.Remove(a);
                        done = true;
                        break;
                    }
                    else if (a.SourceEntity.Name == e.Name)
                    {
                        Associations.Remove(a);
                        done = true;
                        break;
                    }
                }
            }
            while (done == true);
        }

        /// <summary>
        /// Scans the entities repeatedly and, when an association's Entity sits before its
        /// SourceEntity, swaps that entity one slot later. It stops after a pass with no swap or
        /// after 500 passes, comparing names case-insensitively. Example: [Order, Customer] with
        /// Customer as source of Order becomes [Customer, Order] on the first pass, and the second
        /// pass changes nothing.
        /// </summary>
        public List<Entity> GetEntityListSortedByAssociation()
        {
            Entity[] sorted = this.Entities.ToArray();
            // do the sort by Association here
            bool done = false;
            Entity temp;
            int iterations = 500;

            do
            {
                done = false;

                for (int i = 0; i < sorted.Length; i++)
                {
                    foreach (Association a in Associations)
                    {
                        if (string.Compare(a.Entity.Name, sorted[i].Name, true) == 0)
                        {
                            int index = GetIndexOfEntity(sorted, a.SourceEntity.Name);

                            // index > i means i is at most Length - 2, so sorted[i + 1] is in
                            // range; a source not in the array gives -1 and no swap.
                            if (index > i && i < sorted.Length)
                            {
                                temp = sorted[i];
                                sorted[i] = sorted[i + 1];
                                sorted[i + 1] = temp;
                                done = true;
                            }
                        }
                    }
                }

                // At most 500 passes are made even if swaps keep happening.
                iterations--;
            }
            while (done && iterations > 0);

            List<Entity> list = new List<Entity>();

            foreach (Entity entity in sorted)
            {
                list.Add(entity);
            }

            return list;
        }

        /// <summary>
        /// Case-insensitive position lookup; -1 when absent.
        /// </summary>
        private int GetIndexOfEntity(Entity[] entities, string name)
        {
            for (int i = 0; i < entities.Length; i++)
            {
                if (string.Compare(entities[i].Name, name, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }
        #endregion
    }
}
