using System;

namespace Belverel.Console.Library.Designer
{
	public class DesignerListItem
	{
		public string Value { get; set; }

		public string Text { get; set; }

		public DesignerListItem()
		{
		}

		/// <summary>
		/// Create a new <see cref="DesignerListItem"/>
		/// </summary>
		/// <param name="text">The Displayed Name of the Item</param>
		/// <param name="value">The actual value to use</param>
		public DesignerListItem(string text, string value)
		{
			// The order is text first, then value; swapping them would show values to the user.
			this.Text = text;
			this.Value = value;
		}
	}
}
