/*
 * Request data holding a service ID, two names and an array of checkpoint service IDs.
 */
namespace Belverel.Console.Library.ApiModels
{
	public class BeginOperationRequest
	{
		public int ServiceID { get; set; }

		public string AgentName { get; set; }

		public string DependencyName { get; set; }

		public int[] CheckPointServices { get; set; }
	}
}
