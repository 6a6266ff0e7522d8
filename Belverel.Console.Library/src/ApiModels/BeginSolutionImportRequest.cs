/*
 * Request carrying a single raw byte array as its only payload.
 */
namespace Belverel.Console.Library.ApiModels
{
	public class BeginSolutionImportRequest
	{
		public byte[] Data { get; set; }
	}
}
