/*
 * Base class for project tree nodes. Each node has a label fixed at construction, settable text
 * and ActionMode details, and a list of child nodes.
 */
using System.Collections.Generic;

internal abstract class ProjectNode
{
  private readonly string label;
  private string text;
  private ActionMode details;
  /// <summary>
  /// Starts as an empty list, so children can be added without a null check unless SetChildren
  /// later replaces it with null.
  /// </summary>
  private List<ProjectNode> children = new List<ProjectNode>();

  public ProjectNode(string label) => this.label = label;

  public string GetLabel() => this.label;

  public string GetText() => this.text;

  public void SetText(string value) => this.text = value;

  public ActionMode GetDetails() => this.details;

  public void SetDetails(ActionMode value) => this.details = value;

  public List<ProjectNode> GetChildren() => this.children;

  public void SetChildren(List<ProjectNode> value) => this.children = value;
}
