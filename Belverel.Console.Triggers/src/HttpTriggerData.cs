/*
 * Holds the HTTP trigger's settings as strings, each marked with DesignerAttribute so the designer
 * can render a text, select or password field and knows which ones are required.
 */
using System;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	public class HttpTriggerData
	{
		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Service Url", RequiredField = true)]
		public string Url
		{
			get;
			set;
		}

		/// <summary>
		/// The select offers GET and POST, taken from HttpMethodTypeListItems.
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
		/// Defaults are Method GET and Timeout TimeSpan.FromSeconds(10).ToString(), which is
		/// "00:00:10", a form that TimeSpan.Parse in HttpTrigger.Pulse reads back as ten seconds.
		/// Url, Username, Password and Domain start as null.
		/// </summary>
		public HttpTriggerData()
		{
			Method = "GET";
			Timeout = global::System.TimeSpan.FromSeconds(10.0).ToString();
		}
	}
}
