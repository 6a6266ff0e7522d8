/*
 * Response holding a sequence of validation error strings and two flags, one marking success and
 * one marking requeueing.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.ApiModels
{
	public class BeginSolutionImportResponse
	{
		public IEnumerable<string> ValidationErrors { get; set; }

		public bool Success { get; set; }

		public bool ReQueue { get; set; }
	}
}
