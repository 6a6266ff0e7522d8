/*
 * Pairs a control name with an error message for one validation failure.
 */
namespace Belverel.Console.Library.Designer
{
	public class DynamicLayoutError
	{
		public string ControlName { get; set; }

		public string ErrorMessage { get; set; }

		public DynamicLayoutError()
		{

		}
	}
}
