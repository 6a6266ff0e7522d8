/*
 * Builds a tree of a web service proxy assembly that fills in only when a node is expanded. The
 * root lists the assembly's types. A service type lists its service methods, any other type lists
 * its properties, and a method lists its parameters as leaves. Each child's Tag holds an
 * AssemblySchemaNodeInfo whose index field selects both what LoadChildren fetches and the image
 * GetImageIndex returns. Every child goes through CreateNode, which passes it to LoadPlaceholder
 * before returning it.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel.Design;
using System.Reflection.Emit;
using Belverel.BDC.Core;
using Belverel.BDC.Common;

namespace Belverel.BDC.Studio
{
    public class AssemblySchemaNodeInfo : SchemaNodeInfo
    {      
        public Assembly TheAssembly;
        public Type TheType;
        public MethodInfo TheMethod;

        /// <summary>
        /// Node kind: 0 is the assembly root, 1 a type, 2 a property and 3 a method. The name-only
        /// constructor leaves it at its default of 0.
        /// </summary>
        private int index;

        public AssemblySchemaNodeInfo(Assembly assembly)
        {
            // The title reads the default namespace from the current project's connection.
            this._objectTitle = string.Format("Web Service Proxy ({0})",Project.Current.Connection.DefaultNamespace);
            this.TheAssembly = assembly;
            this.index = 0;
        }

        public AssemblySchemaNodeInfo(Assembly assembly, Type type)
        {
            ReflectionHelper helper = new ReflectionHelper();

            if (helper.IsServiceType(type))
            {
                this._objectTitle = string.Format("{0} (WebService)", type.Name);
            }
            else
            {
                this._objectTitle = type.Name;
            }

            this.TheAssembly = assembly;
            this.TheType = type;
            this.index = 1;
        }

        /// <summary>
        /// Only the title is taken from pInfo; the property itself is not stored.
        /// </summary>
        public AssemblySchemaNodeInfo(Assembly assembly, PropertyInfo pInfo)
        {
            this._objectTitle = string.Format("{0} ({1})", pInfo.Name, pInfo.PropertyType.FullName);
            this.TheAssembly = assembly;
            this.index = 2;
        }

        public AssemblySchemaNodeInfo(Assembly assembly, MethodInfo mInfo)
        {
            this._objectTitle = string.Format("{0} returns {1}", mInfo.Name, mInfo.ReturnParameter.ParameterType.FullName);
            this.TheAssembly = assembly;
            this.TheMethod = mInfo;
            this.index = 3;
        }

        /// <summary>
        /// When suppressload is true, the node counts as already loaded, so LoadChildren does
        /// nothing for it.
        /// </summary>
        public AssemblySchemaNodeInfo(string name, bool suppressload)
        {
            this._objectTitle = name;
            this.loaded = suppressload;
        }

        public override void LoadChildren(TreeNode node)
        {
            if (!this.loaded)
            {
                // The original label is kept so that the finally block can remove the
                // "(expanding...)" suffix whether or not the load throws.
                string text = node.Text;
                node.Text = string.Format("{0} (expanding...)", text);
                // Update forces a repaint, so the suffix shows before the reflection work runs on
                // the UI thread.
                node.TreeView.Update();

                try
                {
                    #region actual load code

                    // Clearing first means expansion shows only the real children and drops
                    // whatever was there before.
                    node.Nodes.Clear();
                    switch (this.index)
                    {
                        case 0:
                            this.LoadObjects(node);
                            break;
                        case 1:
                            this.LoadProperties(node);
                            break;
                        // Index 2 has no case, so expanding a property node only clears its
                        // children.
                        case 3:
                            this.LoadMethod(node);
                            break;
                    }

                    #endregion actual load code

                    // The flag is set only after a successful load, so a load that throws is tried
                    // again on the next expansion.
                    this.loaded = true;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    node.Text = text;
                }
            }
        }        

        private void LoadProperties(TreeNode node)
        {
            ReflectionHelper helper = new ReflectionHelper();

            if (helper.IsServiceType(this.TheType))
            {
                foreach (MethodInfo info in helper.GetServiceMethods(this.TheType))
                {
                    node.Nodes.Add(this.CreateNode(node, new AssemblySchemaNodeInfo(this.TheAssembly, info)));
                }
            }
            else
            {
                foreach (PropertyInfo pInfo in helper.GetObjectProperties(this.TheType))
                {
                    node.Nodes.Add(this.CreateNode(node, new AssemblySchemaNodeInfo(this.TheAssembly, pInfo)));
                }
            }
        }

        private void LoadObjects(TreeNode node)
        {
            ReflectionHelper helper = new ReflectionHelper();

            foreach (Type type in helper.GetObjects(this.TheAssembly))
            {
                node.Nodes.Add(this.CreateNode(node, new AssemblySchemaNodeInfo(this.TheAssembly, type)));
            }
        }

        private void LoadMethod(TreeNode node)
        {
            foreach (ParameterInfo pInfo in this.TheMethod.GetParameters())
            {
                // Parameter leaves are plain nodes keyed by parameter name, with no Tag and no
                // placeholder, so they cannot be expanded.
                node.Nodes.Add(pInfo.Name, string.Format("{0} ({1})", pInfo.Name, pInfo.ParameterType.FullName),(int)ImageIndex.Property,(int)ImageIndex.Property);
            }
        }

                
        public TreeNode CreateNode(TreeNode node, SchemaNodeInfo info)
        {
            // The image is the same whether selected or not, and the child shares its tree's
            // context menu.
            TreeNode childNode = new TreeNode(info.Title);
            childNode.SelectedImageIndex = info.GetImageIndex();
            childNode.ImageIndex = childNode.SelectedImageIndex;
            childNode.ContextMenuStrip = node.TreeView.ContextMenuStrip;
            childNode.Tag = info;
            info.LoadPlaceholder(childNode);
            return childNode;
        }

        /// <summary>
        /// The root uses image 3, Folder in ImageIndex.
        /// </summary>
        public override int GetImageIndex()
        {
            // For example, index 3 gives ImageIndex.Method, which is 13. Any value outside 0 to 3
            // falls through to Servers.
            switch (this.index)
            {
                case 0:
                    return (int)ImageIndex.Folder;

                case 1:
                    return (int)ImageIndex.Class;

                case 2:
                    return (int)ImageIndex.Property; // 14

                case 3:
                    return (int)ImageIndex.Method; // 13
            }

            return (int)ImageIndex.Servers;
        }
    }  
}
