/*
 * Links a source entity to a target entity through a named method, as a settable property bag;
 * SourceEntityName exposes the source's name as a flat string for binding.
 */
using System.Xml.Serialization;

namespace Belverel.BDC.Common
{

    public class Association
    {
        private string _Name;
        private Entity _SourceEntity;
        private Entity _Entity;

        private Method _Method;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public Entity SourceEntity
        {
            get { return _SourceEntity; }
            set { _SourceEntity = value; }
        }

        /// <summary>
        /// Little thing for doing bindable databinding
        /// </summary>
        [XmlIgnore()]
        public string SourceEntityName
        {
            // Returns the empty string rather than null when no source entity is set, and
            // XmlIgnore keeps it out of serialized output.
            get
            {
                if (SourceEntity != null)
                {
                    return SourceEntity.Name;
                }

                return string.Empty;
            }
        }

        public Entity Entity
        {
            get { return _Entity; }
            set { _Entity = value; }
        }

        public Method Method
        {
            get { return _Method; }
            set { _Method = value; }
        }
    }
}
