using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Belverel.DataSync.Addins
{
    /// <summary>
    /// A file of an add-in package; FileName is relative to the package root.
    /// </summary>
    public class AddinFile
    {
        [XmlAttribute]
        public string FileName { get; set; }

        /// <summary>
        /// Deleted again when the add-in is uninstalled.
        /// </summary>
        [XmlAttribute]
        public bool Uninstall { get; set; }
    }

    /// <summary>
    /// One add-in: the files for 32 and 64 bit processes.
    /// </summary>
    public class Addin
    {
        [XmlAttribute]
        public Guid ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        public List<AddinFile> x86Files { get; set; } = new List<AddinFile>();

        public List<AddinFile> x64Files { get; set; } = new List<AddinFile>();
    }

    /// <summary>
    /// Reads and writes an add-in list: the Install.xml of a package and the
    /// Belverel.DataSync.Addins.xml list the Studio reads share this format.
    /// </summary>
    public class AddinManager
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<Addin>), new XmlRootAttribute("Addins"));

        /// <summary>
        /// A list file that does not exist yet gives an empty list.
        /// </summary>
        public List<Addin> LoadAddins(string fileName)
        {
            if (!File.Exists(fileName))
                return new List<Addin>();

            using (var stream = File.OpenRead(fileName))
                return (List<Addin>)Serializer.Deserialize(stream);
        }

        public void SaveAddins(string fileName, List<Addin> addins)
        {
            using (var stream = File.Create(fileName))
                Serializer.Serialize(stream, addins);
        }
    }
}
