/*
 * Describes one entity method: its kind, its name, whether it returns a collection, and its lists
 * of properties, input parameters, return columns and filters.
 */
using System.Xml.Serialization;

namespace Belverel.BDC.Common
{
    public class Method
    {
        public enum MethodType : int
        {
            IdEnumerator = 0,
            Finder = 1,
            SpecificFinder = 2
        }

        private MethodType _methodType;
        private string _name;
        private bool _isCollection = false;

        public bool IsCollection
        {
            get { return _isCollection; }
            set { _isCollection = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public MethodType TypeOfMethod
        {
            get { return _methodType; }
            set { _methodType = value; }
        }

        /// <summary>
        /// Every Method starts with its own empty lists, so callers can add to them straight after
        /// construction.
        /// </summary>
        public PropertyList Properties = new PropertyList();
        public ParameterList InputParameters = new ParameterList();
        public EntityColumnList ReturnColumns = new EntityColumnList();
        public FilterList Filters = new FilterList();

        public Method()
        {
        }
    }
}
