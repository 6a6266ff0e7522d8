/*
 * Holds the compare and synchronisation settings shown in a property grid, which reads the
 * Category, Description, TypeConverter and Editor attributes. White-space and case differences are
 * ignored by default, and the sync service stops on an error by default; the other flags start
 * off.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using Belverel.DataSync;

public sealed class CompareOptions
{
  private bool ignoreInvalidXmlChars;
  private bool overrideSslCheck;
  private bool emptyStringAndNullAreEqual;
  private DuplicateKeyMode duplicateKeyMode;
  /// <summary>
  /// Null until assigned; nothing here creates an empty list.
  /// </summary>
  private List<ProjectProperty> properties;
  /// <summary>
  /// Null until assigned. It is exposed through the Assembiles property.
  /// </summary>
  private List<string> assemblies;
  private bool ignoreWhiteSpace = true;
  private bool ignoreCase = true;
  /// <summary>
  /// The default is the name of the enum's zero value, kept as a string.
  /// SynchronisationOptionConverter lets the grid edit it as a choice of options.
  /// </summary>
  private string syncOption = default (SynchronisationOption).ToString();
  private bool syncFailOnError = true;

  public CompareOptions()
  {
  }

  [System.ComponentModel.Category("Text Compare")]
  [System.ComponentModel.Description("Ignores invalid Xml document characters when comparing string data.")]
  public bool IgnoreInvalidXmlChars
  {
    get => this.ignoreInvalidXmlChars;
    set => this.ignoreInvalidXmlChars = value;
  }

  [System.ComponentModel.Category("Text Compare")]
  [System.ComponentModel.Description("Ignores White-space differences when comparing string data.")]
  public bool IgnoreWhiteSpace
  {
    get => this.ignoreWhiteSpace;
    set => this.ignoreWhiteSpace = value;
  }

  [System.ComponentModel.Category("Text Compare")]
  [System.ComponentModel.Description("Provides a case-insensitive compare of string data.")]
  public bool IgnoreCase
  {
    get => this.ignoreCase;
    set => this.ignoreCase = value;
  }

  [System.ComponentModel.Category("Synchronisation Service")]
  [System.ComponentModel.Description("Sets the Synchronisation Mode for use with the Synchronisation Service.")]
  [System.ComponentModel.TypeConverter(typeof (SynchronisationOptionConverter))]
  public string SyncOption
  {
    get => this.syncOption;
    set => this.syncOption = value;
  }

  [System.ComponentModel.Category("Synchronisation Service")]
  [System.ComponentModel.Description("Causes the Synchronisation Service to Fail on an Error.")]
  public bool SyncFailOnError
  {
    get => this.syncFailOnError;
    set => this.syncFailOnError = value;
  }

  [System.ComponentModel.Category("Connection")]
  [System.ComponentModel.Description("Override SSL Validation, trust all SSL certificates.")]
  public bool OverrideSSLCheck
  {
    get => this.overrideSslCheck;
    set => this.overrideSslCheck = value;
  }

  [System.ComponentModel.Category("Text Compare")]
  [System.ComponentModel.Description("Empty strings and NULL are considered equal.")]
  public bool EmptyStringAndNullAreEqual
  {
    get => this.emptyStringAndNullAreEqual;
    set => this.emptyStringAndNullAreEqual = value;
  }

  [System.ComponentModel.Category("Duplicates")]
  [System.ComponentModel.Description("How are Duplicate Keys Values handled.")]
  public DuplicateKeyMode DuplicateKeyMode
  {
    get => this.duplicateKeyMode;
    set => this.duplicateKeyMode = value;
  }

  [System.ComponentModel.Category("Properties")]
  [System.ComponentModel.Description("Specific Project Properties")]
  [System.ComponentModel.Editor(typeof (ProjectPropertiesEditor), typeof (UITypeEditor))]
  public List<ProjectProperty> Properties
  {
    get => this.properties;
    set => this.properties = value;
  }

  [System.ComponentModel.Category("Assemblies")]
  [System.ComponentModel.Description("Specific Assemblies to Load for Dynamic Columns")]
  [System.ComponentModel.Editor(typeof (StringTypedEditor), typeof (UITypeEditor))]
  public List<string> Assembiles
  {
    get => this.assemblies;
    set => this.assemblies = value;
  }
}
