namespace Belverel.BDC.Common
{
    /// <summary>
    /// A parameter of an action: the column name filled into the action's Url at position Index.
    /// </summary>
    public class ActionParameter
    {
        private string _name;
        private int _index;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public ActionParameter()
        {
        }
    }
}
