/*
 * Holds settings for an Exchange mailbox trigger as designer-editable properties; only ExchangeUrl
 * is marked as required.
 */
using System;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Independentsoft.Exchange;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System.Web;

namespace Belverel.Console.Triggers
{
    public class ExchangeTriggerData
    {
        [DesignerAttribute(Description = "Exchange Server Url", ControlType = DesignerControlType.TextBox, RequiredField = true)]
        public string ExchangeUrl { get; set; }

        [DesignerAttribute(Description = "Mailbox name", ControlType = DesignerControlType.TextBox)]
        public string Mailbox { get; set; }

        [DesignerAttribute(Description = "Username", ControlType = DesignerControlType.TextBox, RequiredField = false)]
        public string Username { get; set; }

        [DesignerAttribute(Description = "Password", ControlType = DesignerControlType.TextBoxPassword, RequiredField = false)]
        public string Password { get; set; }

        public ExchangeTriggerData()
        {
            // Pre-fills the required ExchangeUrl, the only property given a value before editing;
            // Mailbox, Username and Password start null.
            ExchangeUrl = "https://outlook.office365.com/ews/Exchange.asmx";
        }
    }
}
