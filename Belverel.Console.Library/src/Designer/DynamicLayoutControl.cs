/*
 * Holds one form control: its name and string value plus display settings copied from designer
 * metadata. Typed constructors turn int and bool values into strings, so every value is handled as
 * text. Rows hold these controls, and validation and value copying read and write Name and Value.
 */
using System;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Library.Designer
{
	/// <summary>
	/// The basic control type used to build a form line.
	/// Each control has a Name and a Value for display.
	/// Added to a <see cref="DynamicLayoutRow"/> class
	/// </summary>
	public class DynamicLayoutControl
	{
		public string Name { get; set; }

		public string Value { get; set; }

		public DesignerControlType ControlType { get; set; }

		public string DisplayName { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Defaults to true, while DesignerAttribute.RequiredField defaults to false. A control
		/// built directly therefore counts as required in GetControlErrors unless it is reset.
		/// </summary>
		public bool RequiredField { get; set; } = true;

		public string Role { get; set; } = "User";

		public int Rows { get; set; } = 5;

		public DesignerLayoutSpanEnum Span { get; set; } = DesignerLayoutSpanEnum.Span12;

		public bool ShowStringBuilder { get; set; } = true;

		public bool ShowLabel { get; set; } = true;

		public bool Visible { get; set; } = true;

		public bool Enabled { get; set; } = true;

		public DesignerListCollection ListValues { get; set; }
		
		public bool ListValuesDataSourceAutoPostBack { get; set; }

		public string Extension { get; set; }

		public string ContentType { get; set; }

		/// <summary>
		/// Leaves Name null. Only the other constructors reject a null name with
		/// ArgumentNullException.
		/// </summary>
		public DynamicLayoutControl()
		{
		}

		public DynamicLayoutControl(string name) : this(name, (string)null)
		{
		}

		public DynamicLayoutControl(string name, string value)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			Value = value;
		}

		public DynamicLayoutControl(string name, int value)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			// Uses the default ToString. A bool gives True or False, which Convert.ToBoolean
			// parses back.
			Value = value.ToString();
		}

		public DynamicLayoutControl(string name, bool value)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			Value = value.ToString();
		}
	}
}
