using System.Windows.Forms;

namespace Belverel.BDC.Studio
{
    
    /// <summary>
    /// Base for tree nodes whose children load on demand behind one placeholder child.
    /// </summary>
    public class SchemaNodeInfo
    {
        protected bool loaded = false;

        protected string _objectTitle;
        public string Title { get { return _objectTitle; } }

        /// <summary>
        /// Clears the specified node and adds a place holder node ready to be loaded on demand
        /// </summary>
        /// <param name="node"></param>
        public void LoadPlaceholder(TreeNode node)
        {
            node.Nodes.Clear();
            // The placeholder makes the tree show an expand mark before real children exist.
            node.Nodes.Add("_BLANK");
            loaded = false;
        }

        /// <summary>
        /// Loads the Children
        /// </summary>
        /// <param name="node"></param>
        public virtual void LoadChildren(TreeNode node)
        {            
        }

        /// <summary>
        /// Gets the Icon
        /// </summary>
        /// <returns></returns>
        public virtual int GetImageIndex()
        {
            return 0;
        }
    }
}
