/*
 * Holds the JSON trigger's settings as strings, each tagged with DesignerAttribute to choose its
 * input control and whether it is required. It matches HttpTriggerData plus the Expression used to
 * pick a value out of the reply.
 */
using System;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	public class JsonTriggerData
	{
		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Service Url", RequiredField = true)]
		public string Url
		{
			get;
			set;
		}

		/// <summary>
		/// JsonTrigger.Pulse passes this to JObject.SelectToken after token expansion, so it must
		/// be a path Json.NET accepts.
		/// </summary>
		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Json Expression", RequiredField = true)]
		public string Expression
		{
			get;
			set;
		}

		/// <summary>
		/// Choices come from HttpMethodTypeListItems, the same GET and POST list the HTTP trigger
		/// uses.
		/// </summary>
		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Select, Description = "Http Method", RequiredField = true, ListValuesDataSource = typeof(global::Belverel.Console.Triggers.HttpMethodTypeListItems))]
		public string Method
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Http Timeout", RequiredField = true)]
		public string Timeout
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Username", RequiredField = false)]
		public string Username
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Password, Description = "Password", RequiredField = false)]
		public string Password
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Domain", RequiredField = false)]
		public string Domain
		{
			get;
			set;
		}

		/// <summary>
		/// Defaults are Method GET and Timeout "00:00:10", the string
		/// TimeSpan.FromSeconds(10).ToString() produces and TimeSpan.Parse reads back. Url,
		/// Expression and the credential fields start null.
		/// </summary>
		public JsonTriggerData()
		{
			Method = "GET";
			Timeout = global::System.TimeSpan.FromSeconds(10.0).ToString();
		}
	}
}
