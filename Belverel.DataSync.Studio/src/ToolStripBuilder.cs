/*
 * Builds the main tool strip once the base class applies a layout. It adds buttons, separators and
 * a selection combo box in a fixed order and keeps references to six buttons and the combo box for
 * callers.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class ToolStripBuilder : ToolStripBuilder2
{
  private ToolStripButton firstButton;
  private ToolStripButton secondButton;
  private ToolStripButton thirdButton;
  private ToolStripButton fourthButton;
  private ToolStripButton fifthButton;
  private ToolStripButton sixthButton;
  private ToolStripComboBox selectionComboBox;

  public ToolStripBuilder(ToolStrip toolStrip)
    : base(toolStrip)
  {
  }

  public ToolStripBuilder(ToolStrip toolStrip, ToolStripBuilder2.LayoutSettings settings)
    : base(toolStrip, settings)
  {
  }

  /// <summary>
  /// Hides the base member of the same name and returns the first button instead. All these getters
  /// return null until OnLayoutApplied has run.
  /// </summary>
  public new ToolStripButton GetSettings() => this.firstButton;

  private void SetFirstButton(ToolStripButton button) => this.firstButton = button;

  public ToolStripButton GetSecondButton() => this.secondButton;

  private void SetSecondButton(ToolStripButton button) => this.secondButton = button;

  public ToolStripButton GetThirdButton() => this.thirdButton;

  private void SetThirdButton(ToolStripButton button) => this.thirdButton = button;

  public ToolStripButton GetFourthButton() => this.fourthButton;

  private void SetFourthButton(ToolStripButton button) => this.fourthButton = button;

  public ToolStripButton GetFifthButton() => this.fifthButton;

  private void SetFifthButton(ToolStripButton button) => this.fifthButton = button;

  public ToolStripButton GetSixthButton() => this.sixthButton;

  private void SetSixthButton(ToolStripButton button) => this.sixthButton = button;

  public ToolStripComboBox GetSelectionComboBox() => this.selectionComboBox;

  private void SetSelectionComboBox(ToolStripComboBox comboBox) => this.selectionComboBox = comboBox;

  public override void OnLayoutApplied(ToolStripBuilder2.ToolStripLayout layout)
  {
    // The order of the Add calls sets the order of the items on the strip. Image.FromStream needs
    // its stream to stay open while the image is in use, so the streams are not disposed here.
    this.SetFirstButton(layout.AddImageButton(this.toolStrip, StringLookup.o(-85492948), StringLookup.o(-85464200), Image.FromStream(this.OpenImageStream(StringLookup.o(-85492954)))));
    this.SetSecondButton(layout.AddImageButton(this.toolStrip, StringLookup.o(-85492962), StringLookup.o(-85464247), Image.FromStream(this.OpenImageStream(StringLookup.o(-85492973)))));
    this.SetThirdButton(layout.AddImageButton(this.toolStrip, StringLookup.o(-85492790), StringLookup.o(-85464231), Image.FromStream(this.OpenImageStream(StringLookup.o(-85492769)))));
    layout.AddSeparator(this.toolStrip);
    // This button and the one after the next separator are added but not stored, so callers cannot
    // reach them through this class.
    layout.AddImageButton(this.toolStrip, StringLookup.o(-85492810), StringLookup.o(-85491428), Image.FromStream(this.OpenImageStream(StringLookup.o(-85472817))));
    layout.AddSeparator(this.toolStrip);
    layout.AddImageButton(this.toolStrip, StringLookup.o(-85492863), StringLookup.o(-85491214), Image.FromStream(this.OpenImageStream(StringLookup.o(-85476331))));
    layout.AddSeparator(this.toolStrip);
    this.SetSelectionComboBox(layout.AddComboBox(this.toolStrip, StringLookup.o(-85491653), StringLookup.o(-85493657)));
    // The 200-pixel width is for 96 DPI and is scaled by the strip's DPI. At 144 DPI the factor is
    // 1.5.
    this.GetSelectionComboBox().Width = DpiScaler.ScaleInt(200, this.toolStrip.DeviceDpi / 96f);
    this.SetFourthButton(layout.AddImageButton(this.toolStrip, StringLookup.o(-85476151), StringLookup.o(-85476129), Image.FromStream(this.OpenImageStream(StringLookup.o(-85476184)))));
    this.SetFifthButton(layout.AddImageTextButton(this.toolStrip, StringLookup.o(-85493647), StringLookup.o(-85491393), Image.FromStream(this.OpenImageStream(StringLookup.o(-85493685)))));
    this.GetFifthButton().ToolTipText = StringLookup.o(-85493703);
    this.SetSixthButton(layout.AddImageTextButton(this.toolStrip, StringLookup.o(-85481020), StringLookup.o(-85491444), Image.FromStream(this.OpenImageStream(StringLookup.o(-85493731)))));
    // The sixth button starts disabled, so it can't be used until other code enables it.
    this.GetSixthButton().Enabled = false;
  }
}
