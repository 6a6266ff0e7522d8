using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Common;

namespace Belverel.BDC.Studio.Connection
{
    /// <summary>
    /// Connection page for a web service: the WSDL url (or file) and the namespace of the proxy
    /// classes, compiled into a proxy assembly when the connection is made.
    /// </summary>
    internal class WebServiceConnectionView : AnyConnection
    {
        private readonly TextBox textWsdlUrl;
        private readonly TextBox textNamespace;

        public WebServiceConnectionView()
        {
            Label label1 = new Label();
            label1.Text = "WSDL url or file:";
            label1.Location = new Point(12, 12);
            label1.Size = new Size(420, 16);

            textWsdlUrl = new TextBox();
            textWsdlUrl.Location = new Point(12, 30);
            textWsdlUrl.Size = new Size(420, 20);

            Label label2 = new Label();
            label2.Text = "Proxy namespace:";
            label2.Location = new Point(12, 62);
            label2.Size = new Size(420, 16);

            textNamespace = new TextBox();
            textNamespace.Location = new Point(12, 80);
            textNamespace.Size = new Size(200, 20);
            textNamespace.Text = "WebServiceProxy";

            Controls.AddRange(new Control[] { label1, textWsdlUrl, label2, textNamespace });
            Size = new Size(444, 200);
        }

        public override ConnectionObject GetConnection()
        {
            ConnectionObject c = new ConnectionObject();
            c.TheConnectionType = ConnectionObject.ConnectionType.WebService;
            c.WsdlUrl = textWsdlUrl.Text;
            c.DefaultNamespace = textNamespace.Text;
            c.Initialize();
            return c;
        }

        public override LobConnection GetLobConnection()
        {
            return LobConnection.DefaultLobConnection();
        }
    }
}
