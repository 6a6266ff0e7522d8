using System;

namespace Belverel.Console.Library.Designer
{
	/// <summary>
	/// This Attribute will be used to represent a module as a gui object in a dynamic layout
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public sealed class DesignerAttribute : Attribute
	{
		public DesignerControlType ControlType { get; set; }

		public string DisplayName { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Defaults to false, and FromStephandlerDataObject copies it. A property is only required
		/// when this is set.
		/// </summary>
		public bool RequiredField { get; set; }

		/// <summary>
		/// Defaults to "User" when not set.
		/// </summary>
		public string Role { get; set; } = "User";

		public int Rows { get; set; } = 5;

		public DesignerLayoutSpanEnum Span { get; set; } = DesignerLayoutSpanEnum.Span12;

		public bool ShowStringBuilder { get; set; } = true;

		public DesignerLayoutStyle Layout { get; set; } = DesignerLayoutStyle.Block;

		/// <summary>
		/// A type built with the data service whose items fill the control's list.
		/// </summary>
		public Type ListValuesDataSource { get; set; }
		
		public bool ListValuesDataSourceAutoPostBack { get; set; }

		public string Extension { get; set; }

		public string ContentType { get; set; }

		public string CssClass { get; set; }
	}
}
