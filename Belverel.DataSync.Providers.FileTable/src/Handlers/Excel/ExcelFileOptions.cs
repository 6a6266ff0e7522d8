/*
 * Holds the settings for reading an Excel sheet and turns them to and from a list of
 * ProviderParameter entries. GetInitializationParameters writes each property under a fixed
 * "ExcelFileOptions." name, and Initialize reads the same names back, so the two must stay in
 * step. The registry pair of methods carries no settings.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Handlers.Excel.TypeConverters;
using Belverel.DataSync.Providers.FileTable.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel
{
	public class ExcelFileOptions : ITableConfiguration
	{
		/// <summary>
		/// The number of Decimal Places to apply Rounding for Decimal, Double and Single Datatypes.
		/// Default: 8
		/// </summary>
		[Description("The number of Decimal Places to apply Rounding for Decimal, Double and Single Datatypes.")]
		public int RoundingDecimalPlaces { get; set; } = 8;

		/// <summary>
		/// Excel Worksheet to open
		/// </summary>
		[Description("Excel Worksheet to Open")]
		[TypeConverter(typeof(WorksheetTypeConverter))]
		public string Worksheet { get; set; }

		/// <summary>
		/// Row Number of Header Row
		/// </summary>
		[Description("Row number of Header Row")]
		public int HeaderRowIndex { get; set; } = 1;

		/// <summary>
		/// .NET Formatter Style for Guid's
		/// Default: B - '{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}'
		/// </summary>
		[Description(".NET Formatter Style for Guid's")]
		[TypeConverter(typeof(GuidFormatterTypeConverter))]
		public string GuidFormatStyle { get; set; } = "B";

		/// <summary>
		/// Excel DateTime Format Style
		/// </summary>
		[Description("Excel DateTime Format style")]
		[TypeConverter(typeof(DateTimeFormatterTypeConverter))]
		public string DateTimeFormatStyle { get; set; } = "M/d/yyyy H:mm";

		/// <summary>
		/// Excel Date Format Style
		/// </summary>
		[Description("Excel Date Format style")]
		[TypeConverter(typeof(DateTimeFormatterTypeConverter))]
		public string DateFormatStyle { get; set; } = "M/d/yyyy";

		/// <summary>
		/// Excel TimeSpan Format Style
		/// </summary>
		[Description("Excel TimeSpan Format style")]
		[TypeConverter(typeof(DateTimeFormatterTypeConverter))]
		public string TimeSpanFormatStyle { get; set; } = "H:mm:ss";

		/// <summary>
		/// Integers are written with ToString so that Initialize can read them back with
		/// int.TryParse. A null Worksheet is passed through as a null value.
		/// </summary>
		public List<ProviderParameter> GetInitializationParameters(IDataSourceSecurityService securityService)
		{
			return new List<ProviderParameter>()
			{
				new ProviderParameter("ExcelFileOptions.Worksheet", Worksheet),
				new ProviderParameter("ExcelFileOptions.HeaderRowIndex", HeaderRowIndex.ToString()),
				new ProviderParameter("ExcelFileOptions.RoundingDecimalPlaces", RoundingDecimalPlaces.ToString()),
				new ProviderParameter("ExcelFileOptions.GuidFormatStyle", GuidFormatStyle),
                new ProviderParameter("ExcelFileOptions.DateTimeFormatStyle", DateTimeFormatStyle),
				new ProviderParameter("ExcelFileOptions.DateFormatStyle", DateFormatStyle),
				new ProviderParameter("ExcelFileOptions.TimeSpanFormatStyle", TimeSpanFormatStyle),
			};
		}

		/// <summary>
		/// Names are matched exactly and case-sensitively. Unknown names are ignored, options not
		/// in the list keep their current values, and a repeated name ends with the last value.
		/// </summary>
		public void Initialize(List<ProviderParameter> parameters)
		{
			foreach (ProviderParameter param in parameters)
			{
				// String options are assigned as given, including empty ones. The Excel handler's
				// schema read replaces an empty or null Worksheet with the workbook's first sheet.
				if (param.Name == "ExcelFileOptions.Worksheet")
				{
					Worksheet = param.Value;
				}

				// A value that fails to parse, such as "abc", leaves the old value in place (1 by
				// default). The handler treats the row whose RowIndex equals this value as the
				// header, and rows above it as data, so 3 makes rows 4 onward data.
				if (param.Name == "ExcelFileOptions.HeaderRowIndex" && int.TryParse(param.Value, out int headerRowIndex))
				{
					HeaderRowIndex = headerRowIndex;
				}

				if (param.Name == "ExcelFileOptions.RoundingDecimalPlaces" && int.TryParse(param.Value, out int decimalPlaces))
				{
					RoundingDecimalPlaces = decimalPlaces;
				}

				if (param.Name == "ExcelFileOptions.GuidFormatStyle")
				{
					GuidFormatStyle = param.Value;
				}

				if (param.Name == "ExcelFileOptions.DateTimeFormatStyle")
				{
					DateTimeFormatStyle = param.Value;
				}

				if (param.Name == "ExcelFileOptions.DateFormatStyle")
				{
					DateFormatStyle = param.Value;
				}

				if (param.Name == "ExcelFileOptions.TimeSpanFormatStyle")
				{
					TimeSpanFormatStyle = param.Value;
				}
			}
		}

		public void InitializeFromRegistry(List<ProviderParameter> parameters)
		{
			// No changes.
		}

		/// <summary>
		/// Returns an empty list, so none of these options pass through the registry path.
		/// </summary>
		public List<ProviderParameter> GetRegistryInitializationParameters(IDataSourceSecurityService securityService)
		{
			return new List<ProviderParameter>(); // No changes here
		}
	}
}
