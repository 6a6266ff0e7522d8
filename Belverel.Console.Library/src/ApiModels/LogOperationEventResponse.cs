/*
 * Empty response type with no properties, so an instance carries no data.
 */
namespace Belverel.Console.Library.ApiModels
{
	public class LogOperationEventResponse
	{
	}
}
