/*
 * Request carrying only an integer service ID, with no other data.
 */
namespace Belverel.Console.Library.ApiModels
{
	public class BeginStopServiceRequest
	{
		public int ServiceID { get; set; }
	}
}
