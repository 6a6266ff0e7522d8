using System.Windows.Forms;

// ReSharper disable once CheckNamespace
internal sealed partial class ConnectionStringEditor : UserControl
{
}
