namespace Belverel.DataSync.Providers.MSCrm2011
{
	/// <summary>
	/// Error codes for the MS Crm 2011 Provider
	/// </summary>
	public sealed partial class ErrorCodes
	{
		/// <summary>
		/// Private constructor blocks instantiation, so codes are reached only through static
		/// members.
		/// </summary>
		private ErrorCodes() { }
	}
}
