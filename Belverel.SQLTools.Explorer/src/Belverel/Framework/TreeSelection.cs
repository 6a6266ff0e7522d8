/*
 * Turns a backslash-separated tree path, taken from a Windows Forms tree node's full path or
 * passed as a string, into named fields for server, database, object type, object name and up to
 * three data parts. Each segment has a fixed position: indexes 0 and 2 are skipped, and the level
 * is the segment count minus one.
 */
using System;

namespace Belverel.Framework
{
    public class TreeSelection
    {
        private string _server;
        private string _database;
        private string _objectType;
        private string _objectName;
        private string _objectData;
        private string _objectData2;
        private string _objectData3;
        private TreeLevel _treeLevel;

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }

        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        public string ObjectData
        {
            get { return _objectData; }
            set { _objectData = value; }
        }

        public string ObjectData2
        {
            get { return _objectData2; }
            set { _objectData2 = value; }
        }

        public string ObjectData3
        {
            get { return _objectData3; }
            set { _objectData3 = value; }
        }

        public TreeLevel Level
        {
            get { return _treeLevel; }
            set { _treeLevel = value; }
        }

        /// <summary>
        /// A non-null Tag replaces the object name read from the path, and a Tag that is not a
        /// string gives a null object name through the as cast.
        /// </summary>
        public TreeSelection(System.Windows.Forms.TreeNode node)
        {
            ParsePath(node);

            if (node.Tag != null)
            {
                _objectName = node.Tag as string;
            }
        }

        public TreeSelection(string path)
        {
            ParsePath(path);
        }

        private void ParsePath(System.Windows.Forms.TreeNode node)
        {
            ParsePath(node.FullPath);

            if (node.Tag != null)
            {
                _objectName = node.Tag as string;
            }
        }

        /// <summary>
        /// A field is set only when its index exists, so shorter paths leave the later fields null.
        /// Example: "R\S\X\D\T" gives Server "S", Database "D", ObjectType "T" and five segments,
        /// so Level is 4, ObjectType. A path with no backslash gives Level Nothing.
        /// </summary>
        private void ParsePath(string path)
        {
            string[] Values = path.Split(char.Parse(@"\"));

            if (Values.Length > 1)
                _server = Values[1];

            if (Values.Length > 3)
                _database = Values[3];

            if (Values.Length > 4)
                _objectType = Values[4];

            if (Values.Length > 5)
                _objectName = Values[5];

            if (Values.Length > 6)
                _objectData = Values[6];

            if (Values.Length > 7)
                _objectData2 = Values[7];

            if (Values.Length > 8)
                _objectData3 = Values[8];

            // With more than nine segments, the cast gives a number outside the named levels.
            Level = (TreeLevel)Values.Length - 1;
        }

        /// <summary>
        /// Member order matters, because each value equals the segment count minus one for a path
        /// at that depth.
        /// </summary>
        public enum TreeLevel
        {
            Nothing,
            SqlServer,
            DatabasesLeafNode,
            Database,
            ObjectType,
            Object,
            ObjectData,
            ObjectData2,
            ObjectData3
        }
    }
}
