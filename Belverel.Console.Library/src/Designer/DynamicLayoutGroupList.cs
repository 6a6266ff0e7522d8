/*
 * A list of groups with action names and URLs, an error flag and a type name. It checks required
 * fields, copies values into controls by name, and builds a one-group layout from an object's
 * designer-annotated properties. The builder creates one row per annotated property and fills list
 * choices by constructing the attribute's data source type with the data service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Designer
{
	public class DynamicLayoutGroupList : List<DynamicLayoutGroup>
	{
		public string DefaultActionName { get; set; }
		public string DefaultActionUrl { get; set; }

		public string SecondaryActionName { get; set; }
		public string SecondaryActionUrl { get; set; }
		
		public bool HasError { get; set; }
		
		public string TypeName { get; set; }

		/// <summary>
		/// The params array is passed through the IList overload, so the groups are appended with
		/// AddRange. A null array throws there.
		/// </summary>
		public DynamicLayoutGroupList(params DynamicLayoutGroup[] groups) : this((IList<DynamicLayoutGroup>)groups)
		{
		}

		public DynamicLayoutGroupList(IList<DynamicLayoutGroup> groups)
		{
			this.AddRange(groups);
		}

		public DynamicLayoutGroupList()
		{

		}

		/// <summary>
		/// Searches the controls for required fields with no data and report them as errors.
		/// </summary>
		public IList<DynamicLayoutError> GetControlErrors()
		{
			List<DynamicLayoutError> retVal = new List<DynamicLayoutError>();

			foreach (var group in this)
			{
				// Only Block-style groups are validated, and groups of any other style are
				// skipped.
				if (group.Style != DynamicLayoutGroupStyle.Block) continue;
				
				foreach (var row in group.Rows)
				{
					foreach (var control in row.Controls)
					{
						// A required control whose Value is null or empty gives one error named
						// after that control. Whitespace counts as filled.
						if (control.RequiredField && string.IsNullOrEmpty(control.Value))
						{
							retVal.Add(new DynamicLayoutError
							{
								ControlName = control.Name,
								ErrorMessage = "Required Field."
							});
						}
					}
				}
			}
			return retVal;
		}

		public void CopyValuesTo(Dictionary<string, object> values)
		{
			foreach (var group in this)
			{
				foreach (var row in group.Rows)
				{
					foreach (var control in row.Controls)
					{
						if (values.ContainsKey(control.Name))
						{
							// Only controls whose name is a key are changed, and all others keep
							// their values. A null entry sets Value to null. Controls sharing a
							// name across groups all receive the same value.
							control.Value = values[control.Name]?.ToString();
						}
					}
				}
			}
		}

		/// <summary>
		/// Create a <see cref="DynamicLayoutGroupList"/> for a <see cref="IStephandlerDataObject"/>
		/// </summary>
		public static DynamicLayoutGroupList FromStephandlerDataObject(IDataService dataService, string title, string description, object value)
		{
			var propFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty;

			// Throws NullReferenceException when value is null.
			Type type = value.GetType();

			var designerFields = DesignerHelper.GetDesignerFields(type);

			var layoutRows = new List<DynamicLayoutRow>();

			foreach (string key in designerFields.Keys)
			{
				var field = designerFields[key];

				// Reads the property by name and casts it with as string. A non-string property
				// gives null, so an int property, for example, yields an empty control that counts
				// as missing when required.
				var retVal = new DynamicLayoutControl(key, type.InvokeMember(key, propFlags, null, value, null) as string)
				{
					ControlType = field.ControlType,
					Description = field.Description,
					RequiredField = field.RequiredField,
					Role = field.Role,
					ContentType = field.ContentType,
					Extension = field.Extension,
					DisplayName = field.DisplayName,
					Rows = field.Rows,
					ListValuesDataSourceAutoPostBack = field.ListValuesDataSourceAutoPostBack,
					ShowStringBuilder = field.ShowStringBuilder,
					Span = field.Span
				};

				Type targetSource = field.ListValuesDataSource;

				if (targetSource != null)
				{
					// Calls a constructor of the data source type, public or not, that takes the
					// data service. The result must implement IEnumerable<DesignerListItem>.
					// Otherwise listData is null and the loop below throws NullReferenceException.
					var listData = targetSource.InvokeMember(targetSource.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, new object[] { dataService }, System.Globalization.CultureInfo.InvariantCulture) as IEnumerable<DesignerListItem>;

					retVal.ListValues = new DesignerListCollection();

					foreach (DesignerListItem item in listData)
					{
						// Copies each item into a new DesignerListItem rather than keeping the
						// source object.
						retVal.ListValues.Add(new DesignerListItem(item.Text, item.Value));
					}
				}

				// Every annotated property gets its own row holding exactly one control.
				layoutRows.Add(new DynamicLayoutRow(new List<DynamicLayoutControl>(new[] {retVal})));
			}

			// Produces a single group whose Name is left null and whose Style is left at its
			// default value.
			return new DynamicLayoutGroupList(new[] { new DynamicLayoutGroup { Title = title, Description = description, Rows = layoutRows }  });
		}
	}
}
