using System;
using System.Collections;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Ast;

namespace Belverel.DataSync.Studio
{
	/// <summary>
	/// Implements a class that maintains an outline of the document via a <see cref="TreeView" />.
	/// </summary>
	/// <remarks>
	/// To use this class, simply provide a <see cref="TreeView" />, and each time the syntax tree is parsed, pass it
	///		to the <see cref="Process" /> method to update the view.  Typically, this will be done in your
	///		<c>CompilationUnitParsed</c> handler.
	///	<para>Effort is made to preserve tree node expansion when the tree is updated.</para>
	///	<para>Note, it is not recommended to attach the same instance of this class to multiple document's parsed
	///		events (outlines) as there will undoubtedly be a conflict.  Create a unique instance of this class for
	///		each document's outline.</para>
	/// </remarks>
	internal class DocumentOutlineUpdater : IDisposable
	{
		/// <summary>
		/// Compared against the tree view's Tag as object against string, so by reference. Only the
		/// same string instance in Tag makes StartRoot keep the old nodes and EndRoot skip
		/// scrolling to the top.
		/// </summary>
		private readonly string guid;
		private readonly TreeView documentOutlineTreeView;
		private TreeNode parentTreeNode;
		/// <summary>
		/// Stack with its top at index 0 and one entry per started node. The top entry counts the
		/// children started under the node currently open.
		/// </summary>
		private ArrayList treeNodeChildren;
		/// <summary>
		/// Stack with its top at index 0 and one entry per open parent level. The top entry is the
		/// position of the next child under parentTreeNode, or among the roots when that is null.
		/// </summary>
		private ArrayList treeNodeIndices;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentOutlineUpdater" /> class.
		/// </summary>
		/// <param name="documentOutlineTreeView">A <see cref="TreeView" /> to represent the document outline.</param>
		public DocumentOutlineUpdater(string guid, TreeView documentOutlineTreeView)
		{
            this.guid = guid;
            this.documentOutlineTreeView = documentOutlineTreeView;
		}

		/// <summary>
		/// Disposing the updater also disposes the tree view passed to the constructor, so the view
		/// can't be used after this.
		/// </summary>
		public void Dispose()
		{
			if(documentOutlineTreeView != null)
				documentOutlineTreeView.Dispose();
		}

		/// <summary>
		/// Represents the current index child tree node being processed while parsing the document structure; indicated by the
		///		<see cref="treeNodeIndices" /> list.
		/// </summary>
		private int CurrentTreeNodeIndex
		{
			get
			{
				// Only valid between StartRoot and EndRoot. Before StartRoot the list is null.
				return (int)treeNodeIndices[0];
			}
			set
			{
				treeNodeIndices[0] = value;
			}
		}

		/// <summary>
		/// Ends the parsing of an AST node and updates the appropriate indices to maintain document order.
		/// </summary>
		/// <param name="moveUp">
		/// <see langword="true" /> to move to the parent node; otherwise, <see langword="false" />.
		/// </param>
		private void EndNode(bool moveUp)
		{
			// Check if a tree node wasn't previously expanded to a level that is no longer necessary

			if (!moveUp && parentTreeNode != null && CurrentTreeNodeIndex > 0 && CurrentTreeNodeIndex - 1 < parentTreeNode.Nodes.Count)
				RemoveChildNodes(parentTreeNode.Nodes[CurrentTreeNodeIndex - 1], ParentTreeNodeChildCount);
			// The trim above reads the top child count, so it has to run before this pop.
			treeNodeChildren.RemoveAt(0);

			// Move up
			if (moveUp)
			{
				// Remove child nodes beyond the current number of children (if needed)
				if (parentTreeNode != null)
				{
					// Drops children that were not revisited in this pass. For example, with 5
					// members before and 3 now, the nodes at positions 3 and 4 go.
					RemoveChildNodes(parentTreeNode, CurrentTreeNodeIndex);

					// Trim top index and move up
					treeNodeIndices.RemoveAt(0);
					// A root TreeNode has a null Parent, so leaving a top-level node returns to
					// the root level. That level is the one the else branch trims.
					parentTreeNode = parentTreeNode.Parent;
				}
				else
				{
					// Remove excessive root nodes
					while (CurrentTreeNodeIndex < documentOutlineTreeView.Nodes.Count)
						documentOutlineTreeView.Nodes.RemoveAt(CurrentTreeNodeIndex);
				}
			}
		}

		/// <summary>
		/// Ends the parsing of the root AST node.
		/// </summary>
		private void EndRoot()
		{
			// At this point parentTreeNode is null, so this trims surplus root nodes, not
			// children.
			EndNode(true);

			if(documentOutlineTreeView.Tag != guid)
			{
			// Scroll back to top
                if (documentOutlineTreeView.Nodes.Count > 0)
                    documentOutlineTreeView.TopNode = documentOutlineTreeView.Nodes[0];
            }

			// Pairs with BeginUpdate in StartRoot.
			documentOutlineTreeView.EndUpdate();
		}

		/// <summary>
		/// Represents the current number of child tree nodes for the current parent; indicated by the
		///		<see cref="treeNodeChildren" /> list.
		/// </summary>
		private int ParentTreeNodeChildCount
		{
			get
			{
				return (int)treeNodeChildren[0];
			}
			set
			{
				treeNodeChildren[0] = value;
			}
		}

		/// <summary>
		/// Processes child nodes of the specified parent <see cref="IAstNode" />.
		/// </summary>
		/// <param name="compilationUnit">The current compilation unit being processed.</param>
		/// <param name="node">The parent AST node.</param>
		private void ProcessChildNodes(ICompilationUnit compilationUnit, IAstNode node)
		{
			if (node.ChildNodeCount > 0)
			{
				// A nested compilation unit becomes the current unit for its descendants, so the
				// HasLanguageTransitions check uses the nearest one.
				if (node is ICompilationUnit)
					compilationUnit = (ICompilationUnit)node;
				foreach (IAstNode childNode in node.ChildNodes)
					ProcessNode(compilationUnit, childNode);
			}
		}

		/// <summary>
		/// Processes a .NET <see cref="AstNode" />.
		/// </summary>
		/// <param name="compilationUnit">The current compilation unit being processed.</param>
		/// <param name="node">The parent AST node.</param>
		private void ProcessDotNetNode(ICompilationUnit compilationUnit, AstNode node)
		{
			switch (node.NodeType)
			{
				case DotNetNodeType.CompilationUnit: // COMPILATION UNIT (must always be processed to parse child nodes)
					// Only the outermost compilation unit starts and ends the outline. Nested
					// units only pass their children through.
					if (node.ParentNode == null)
						StartRoot();
					break;
				case DotNetNodeType.NamespaceDeclaration: // NAMESPACE DECLARATION
				case DotNetNodeType.ClassDeclaration: // CLASS DECLARATION
				case DotNetNodeType.EnumerationDeclaration: // ENUMERATION TYPE DECLARATION
				case DotNetNodeType.InterfaceDeclaration: // INTERFACE DECLARATION
				case DotNetNodeType.StandardModuleDeclaration: // MODULE DECLARATION
				case DotNetNodeType.StructureDeclaration: // STRUCTURE DECLARATION (STRUCT IN C#)
					StartNode(true, node);
					break;

				case DotNetNodeType.ExternAliasDirectiveSection: // EXTERN ALIAS DIRECTIVE COLLECTION OUTPUT
					// Empty directive sections get no tree node. The matching check in the second
					// switch must stay the same, or the stacks fall out of step.
					if (((ExternAliasDirectiveSection)node).Directives.Count > 0)
						StartNode(true, node);
					break;
				case DotNetNodeType.UsingDirectiveSection: // USING DIRECTIVE COLLECTION OUTPUT
					if (((UsingDirectiveSection)node).Directives.Count > 0)
						StartNode(true, node);
					break;

				case DotNetNodeType.ExternAliasDirective: // EXTERN ALIAS DIRECTIVE
				case DotNetNodeType.FixedSizeBufferDeclarator: // FIXED SIZE BUFFER INDIVIDUAL DECLARATORS
				case DotNetNodeType.UsingDirective: // USING DIRECTIVE
				case DotNetNodeType.VariableDeclarator: // VARIABLE INDIVIDUAL DECLARATION
				case DotNetNodeType.ConstructorDeclaration: // CONSTRUCTOR DECLARATION
				case DotNetNodeType.DestructorDeclaration: // DESTRUCTOR DECLARATION
				case DotNetNodeType.EnumerationMemberDeclaration: // ENUMERATION TYPE FIELD DECLARATION
				case DotNetNodeType.EventDeclaration: // EVENT DECLARATION
				case DotNetNodeType.InterfaceEventDeclaration: // INTERFACE EVENT DECLARATION
				case DotNetNodeType.InterfaceMethodDeclaration: // INTERFACE METHOD DECLARATION
				case DotNetNodeType.InterfacePropertyDeclaration: // INTERFACE PROPERTY DECLARATION
				case DotNetNodeType.MethodDeclaration: // METHOD DECLARATION
				case DotNetNodeType.OperatorDeclaration: // OPERATOR DECLARATION
				case DotNetNodeType.PropertyDeclaration: // PROPERTY DECLARATION
				case DotNetNodeType.DelegateDeclaration: // DELEGATE DECLARATION
					// Members are leaves (moveDown false), so they fill positions under the
					// current parent without opening a new level.
					StartNode(false, node);
					// Only walk members when the document contains language transitions
					if (compilationUnit != null && !compilationUnit.HasLanguageTransitions)
						return;
					break;

				default: // OTHER (UNHANDLED) NODES
					break;
			}

			ProcessChildNodes(compilationUnit, node);
			// This switch has to mirror the first one. Each StartNode needs one EndNode, with
			// moveUp matching moveDown.
			switch (node.NodeType)
			{
				case DotNetNodeType.CompilationUnit: // COMPILATION UNIT
					if (node.ParentNode == null)
						EndRoot();
					break;

				case DotNetNodeType.NamespaceDeclaration: // NAMESPACE DECLARATION
				case DotNetNodeType.ClassDeclaration: // CLASS DECLARATION
				case DotNetNodeType.EnumerationDeclaration: // ENUMERATION TYPE DECLARATION
				case DotNetNodeType.InterfaceDeclaration: // INTERFACE DECLARATION
				case DotNetNodeType.StandardModuleDeclaration: // MODULE DECLARATION
				case DotNetNodeType.StructureDeclaration: // STRUCTURE DECLARATION (STRUCT IN C#)
					EndNode(true);
					break;
				case DotNetNodeType.ExternAliasDirectiveSection: // EXTERN ALIAS DIRECTIVE COLLECTION OUTPUT
					if (((ExternAliasDirectiveSection)node).Directives.Count > 0)
						EndNode(true);
					break;
				case DotNetNodeType.UsingDirectiveSection: // USING DIRECTIVE COLLECTION OUTPUT
					if (((UsingDirectiveSection)node).Directives.Count > 0)
						EndNode(true);
					break;

				case DotNetNodeType.ExternAliasDirective: // EXTERN ALIAS DIRECTIVE
				case DotNetNodeType.UsingDirective: // USING DIRECTIVE
				case DotNetNodeType.ConstructorDeclaration: // CONSTRUCTOR DECLARATION
				case DotNetNodeType.DestructorDeclaration: // DESTRUCTOR DECLARATION
				case DotNetNodeType.EnumerationMemberDeclaration: // ENUMERATION TYPE FIELD DECLARATION
				case DotNetNodeType.EventDeclaration: // EVENT DECLARATION
				case DotNetNodeType.InterfaceEventDeclaration: // INTERFACE EVENT DECLARATION
				case DotNetNodeType.InterfaceMethodDeclaration: // INTERFACE METHOD DECLARATION
				case DotNetNodeType.InterfacePropertyDeclaration: // INTERFACE PROPERTY DECLARATION
				case DotNetNodeType.MethodDeclaration: // METHOD DECLARATION
				case DotNetNodeType.OperatorDeclaration: // OPERATOR DECLARATION
				case DotNetNodeType.PropertyDeclaration: // PROPERTY DECLARATION
				case DotNetNodeType.DelegateDeclaration: // DELEGATE DECLARATION
					EndNode(false);
					break;
				case DotNetNodeType.FixedSizeBufferDeclarator: // FIXED SIZE BUFFER INDIVIDUAL DECLARATORS
				case DotNetNodeType.VariableDeclarator: // VARIABLE INDIVIDUAL DECLARATION
					EndNode(false);
					break;
				// These types add no node of their own. Their children are still walked, because
				// the first switch lets them fall to the default case.
				case DotNetNodeType.DocumentationComment: // DOCUMENTATION COMMENT
				case DotNetNodeType.EventMemberSpecifier: // SPECIFIES EVENT CLASS (ADD OR REMOVE)
				case DotNetNodeType.InterfaceAccessor: // INTERFACE ACCESSOR
				case DotNetNodeType.MemberSpecifier: // SPECIFIES MEMBER CLASS (VARIABLE OR CONSTANT)
				case DotNetNodeType.ParameterDeclaration: // PARAMETER DECLARATION
				case DotNetNodeType.QualifiedIdentifier: // QUALIFIED IDENTIFIER
				case DotNetNodeType.RegionPreProcessorDirective: // REGION PRE-PROCESSOR DIRECTIVE
				case DotNetNodeType.SingleLineComment: // SINGLE-LINE COMMENT
				case DotNetNodeType.TypeReference: // TYPE REFERENCE
				case DotNetNodeType.AccessorDeclaration: // ACCESSOR DECLARATION
				case DotNetNodeType.FieldDeclaration: // VARIABLE DECLARATION
				case DotNetNodeType.FixedSizeBufferDeclaration: // FIXED SIZE BUFFER DECLARATION
					break;
			}
		}

		/// <summary>
		/// Processes the specified <see cref="IAstNode" />.
		/// </summary>
		/// <param name="compilationUnit">The current compilation unit being processed.</param>
		/// <param name="node">The parent AST node.</param>
		private void ProcessNode(ICompilationUnit compilationUnit, IAstNode node)
		{
			// AstNode is tested first. A LanguageTransitionAstNode adds no tree node and only
			// passes its children on.
			if (node is AstNode) // .NET AST NODE
				ProcessDotNetNode(compilationUnit, (AstNode)node);
			else
				if (node is LanguageTransitionAstNode)
					ProcessChildNodes(compilationUnit, node);
				else // OTHER LANGUAGE NODE
					ProcessOtherLanguageNode(compilationUnit, node);
		}

		/// <summary>
		/// Processes one or many <see cref="IAstNode" /> instances from another source (other than .NET).
		/// </summary>
		/// <param name="compilationUnit">The current compilation unit being processed.</param>
		/// <param name="node">The parent AST node.</param>
		private void ProcessOtherLanguageNode(ICompilationUnit compilationUnit, IAstNode node)
		{
			// Every non-.NET node except a compilation unit becomes a container node. Its children
			// are nested under it.
			if (node is ICompilationUnit)
			{
				if (node.ParentNode == null)
					StartRoot();
			}
			else
				StartNode(true, node);

			ProcessChildNodes(compilationUnit, node);

			if (node is ICompilationUnit)
			{
				if (node.ParentNode == null)
					EndRoot();
			}
			else
				EndNode(true);
		}

		/// <summary>
		/// Removes child tree nodes beyond a specified count.
		/// </summary>
		/// <remarks>This method is useful to recursively drop excessively expanded tree views when a document
		///	is updated.</remarks>
		/// <param name="node">The <see cref="TreeNode" /> to trim.</param>
		/// <param name="count">The desired node count.</param>
		private void RemoveChildNodes(TreeNode node, int count)
		{
			// Removes repeatedly at the same position. With count 2 and 5 nodes, index 2 is
			// removed three times.
			while (count < node.Nodes.Count)
				node.Nodes.RemoveAt(count);
		}

		/// <summary>
		/// Starts the parsing of an <see cref="IAstNode" />.
		/// </summary>
		/// <param name="moveDown">
		/// <see langword="true" /> to move to the child node list; otherwise, <see langword="false" />.
		/// </param>
		/// <param name="node">The <see cref="IAstNode" /> that is being started.</param>
		private void StartNode(bool moveDown, IAstNode node)
		{
			StartNode(moveDown, node, node.DisplayText, node.ImageIndex);
		}

		/// <summary>
		/// Starts the parsing of an <see cref="IAstNode" />.
		/// </summary>
		/// <param name="moveDown">
		/// <see langword="true" /> to move to the child node list; otherwise, <see langword="false" />.
		/// </param>
		/// <param name="node">The <see cref="IAstNode" /> that is being started.</param>
		/// <param name="text">The text of the node to update or add.</param>
		/// <param name="imageIndex">The image index of the node to update or add.</param>
		private void StartNode(bool moveDown, IAstNode node, string text, int imageIndex)
		{
			// Increment the current node's child count and add a node for start of child nodes

			ParentTreeNodeChildCount++;
			// Opens the child counter for the node being started. EndNode pops it.
			treeNodeChildren.Insert(0, 0);

			// Determine whether to update an existing node or add a new one

			bool addNewNode = false;
			// An existing node at the current position is reused rather than replaced. That keeps
			// its expansion state and children between passes.
			if (parentTreeNode == null)
			{
				if (CurrentTreeNodeIndex >= documentOutlineTreeView.Nodes.Count)
					addNewNode = true;
			}
			else
			{
				if (CurrentTreeNodeIndex >= parentTreeNode.Nodes.Count)
					addNewNode = true;
			}

			// Update or add new node as necessary

			TreeNode newNode;
			if (addNewNode)
			{
				newNode = new TreeNode();
				newNode.Text = text;
				newNode.ImageIndex = imageIndex;
				newNode.SelectedImageIndex = imageIndex;
				newNode.Tag = node;
				if (parentTreeNode == null)
					documentOutlineTreeView.Nodes.Add(newNode);
				else
				{
					parentTreeNode.Nodes.Add(newNode);
					// A newly added child always expands its parent.
					if (!parentTreeNode.IsExpanded)
						parentTreeNode.Expand();
				}
			}
			else
			{
				if (parentTreeNode == null)
					newNode = documentOutlineTreeView.Nodes[CurrentTreeNodeIndex];
				else
					newNode = parentTreeNode.Nodes[CurrentTreeNodeIndex];
				newNode.Text = text;
				newNode.ImageIndex = imageIndex;
				newNode.SelectedImageIndex = imageIndex;
				newNode.Tag = node;
			}

			// Update index
			CurrentTreeNodeIndex++;

			// Update parent node
			if (moveDown)
			{
				// Only containers become the parent. The new level starts its child positions at
				// 0.
				parentTreeNode = newNode;
				treeNodeIndices.Insert(0, 0);
			}
		}

		/// <summary>
		/// Starts the parsing of the root AST node.
		/// </summary>
		private void StartRoot()
		{
			// Redraw is suspended until EndRoot calls EndUpdate.
			documentOutlineTreeView.BeginUpdate();

            // Create or Re-Use
            if (documentOutlineTreeView.Tag != guid)
            {
                // Nodes are cleared unless Tag is this updater's own guid instance. When they are
                // kept, they are updated in place.
                documentOutlineTreeView.Nodes.Clear();
            }         

			parentTreeNode = null;

			// Each pass starts both stacks with one entry for the root level.
			treeNodeIndices = new ArrayList();
			treeNodeIndices.Add(0);
			treeNodeChildren = new ArrayList();
			treeNodeChildren.Add(0);
		}

		/// <summary>
		/// Processes the specified <see cref="ICompilationUnit" /> instance.
		/// </summary>
		/// <param name="compilationUnit">The compilation unit being processed (may be <see langword="null" />.</param>
		public void Process(ICompilationUnit compilationUnit)
		{
			if (compilationUnit == null)
				return;

			// The unit is passed both as the current compilation unit and as the root node to
			// walk.
			ProcessNode(compilationUnit, compilationUnit);
		}
	}
}
