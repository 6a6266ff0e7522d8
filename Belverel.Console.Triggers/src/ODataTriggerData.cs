/*
 * Holds settings for an OData trigger as strings: service URL, entity, field, optional command,
 * server version, timeout, credentials and a delay. Each property's DesignerAttribute picks its
 * input control and marks it required or optional, and for Version it names ODataVersionListItems
 * as the source of choices.
 */
using System;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	public class ODataTriggerData
	{
		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "OData Service Url", RequiredField = true)]
		public string Url
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "OData Entity", RequiredField = true)]
		public string Entity
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "OData Field", RequiredField = true)]
		public string Field
		{
			get;
			set;
		}

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "OData Service Command", RequiredField = false)]
		public string Command
		{
			get;
			set;
		}

		/// <summary>
		/// ODataVersionListItems offers the values "V1" and "V2" with display texts "Version 1.0"
		/// and "Version 2.0". The constructor default "V2" is one of those values.
		/// </summary>
		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Select, Description = "OData Server Version", RequiredField = true, ListValuesDataSource = typeof(global::Belverel.Console.Triggers.ODataVersionListItems))]
		public string Version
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

		/// <summary>
		/// Uses the Password control type, unlike Username and Domain, which are plain text fields.
		/// </summary>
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

		[global::Belverel.Console.Library.Designer.DesignerAttribute(ControlType = global::Belverel.Console.Library.Designer.DesignerControlType.Text, Description = "Time between Trigger Capture", RequiredField = true)]
		public string Delay
		{
			get;
			set;
		}

		/// <summary>
		/// Defaults are Version "V2", Delay "00:00:00" (a zero TimeSpan) and Timeout
		/// TimeSpan.FromSeconds(30).ToString(), which is "00:00:30", three times the ten-second
		/// default of the HTTP and JSON settings. Both time values use TimeSpan's constant format,
		/// so TimeSpan.Parse can read them back.
		/// </summary>
		public ODataTriggerData()
		{
			Version = "V2";
			Delay = "00:00:00";
			Timeout = global::System.TimeSpan.FromSeconds(30.0).ToString();
		}
	}
}
