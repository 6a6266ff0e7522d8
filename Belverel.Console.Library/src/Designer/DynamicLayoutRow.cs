using System.Collections.Generic;

namespace Belverel.Console.Library.Designer
{
	/// <summary>
	/// A row defines a line on the form and holds <see cref="DynamicLayoutControl"/> items which are rendered in the form.
	/// </summary>
	public class DynamicLayoutRow
	{
		public IList<DynamicLayoutControl> Controls { get; set; } = new List<DynamicLayoutControl>();

		/// <summary>
		/// Keeps the given list, not a copy. From FromControls it is an array, so adding controls
		/// later throws.
		/// </summary>
		public DynamicLayoutRow(IList<DynamicLayoutControl> controls)
		{
			Controls = controls;
		}

		public DynamicLayoutRow()
		{
		}

		public static DynamicLayoutRow FromControls(params DynamicLayoutControl[] controls)
		{
			return new DynamicLayoutRow(controls);
		}

		public static DynamicLayoutRow HR()
		{
			// Not required, so GetControlErrors never reports the separator.
			return FromControls(new DynamicLayoutControl("HR", null) {ControlType = DesignerControlType.Hr, RequiredField = false});
		}
	}
}
