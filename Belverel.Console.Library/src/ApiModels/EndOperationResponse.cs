/*
 * Response carrying only an integer queue length.
 */
namespace Belverel.Console.Library.ApiModels
{
	public class EndOperationResponse
	{
		public int QueueLength { get; set; }
	}
}
