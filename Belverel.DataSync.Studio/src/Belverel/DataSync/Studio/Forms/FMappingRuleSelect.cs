using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Offers the mapping rules that match the loaded data sources; the chosen one is applied.
    /// </summary>
    internal class FMappingRuleSelect : DialogBase
    {
        public FMappingRuleSelect() : base("Apply Mapping Rule", 420)
        {
            Controls.Add(new Label { Text = "Mapping rules that match Data Source (A) and Data Target (B):", Location = new Point(12, 12), AutoSize = true });
            RulesList = new ListBox { Location = new Point(12, 34), Size = new Size(396, 200), IntegralHeight = false };
            RulesList.DoubleClick += (s, e) => { if (RulesList.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
            Controls.Add(RulesList);
            ClientSize = new Size(420, 282);
            buttonCancel.Location = new Point(328, 246);
            buttonOK.Location = new Point(240, 246);
        }

        public ListBox RulesList { get; }

        protected override string GetValidationError() => RulesList.SelectedIndex < 0 ? "Choose a mapping rule." : null;
    }
}
