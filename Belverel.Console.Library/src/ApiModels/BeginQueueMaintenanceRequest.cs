/*
 * Request data holding a startup flag and an integer service ID, with no logic.
 */
namespace Belverel.Console.Library.ApiModels
{
	public class BeginQueueMaintenanceRequest
	{
		public bool Startup { get; set; }

		public int ServiceID { get; set; }
	}
}
