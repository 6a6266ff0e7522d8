/*
 * Holds a project's schema, display name and title as plain get/set pairs with no checks. The
 * title starts from a looked-up string, while the schema and display name start out null.
 */
using Belverel.DataSync;

internal sealed class ProjectSettings
{
 private DataSchema schema;
 private string displayName;
 private string title;

 public ProjectSettings()
 {
  this.SetTitle(StringLookup.o(-85502194));
 }

 public DataSchema GetSchema()
 {
  return this.schema;
 }

 public void SetSchema(DataSchema value)
 {
  this.schema = value;
 }

 public string GetDisplayName()
 {
  return this.displayName;
 }

 public void SetDisplayName(string value)
 {
  this.displayName = value;
 }

 public string GetTitle()
 {
  return this.title;
 }

 public void SetTitle(string value)
 {
  this.title = value;
 }
}
