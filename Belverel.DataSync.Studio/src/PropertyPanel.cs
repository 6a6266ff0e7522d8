/*
 * Wraps a property grid with its toolbar hidden and a search text box docked beneath it; callers
 * reach both controls through the getters and can hide the box.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class PropertyPanel : UserControl {
    private readonly IContainer components;
    private CueTextBox searchBox;
    private PropertyGrid propertyGrid;

    public PropertyPanel() {
        InitializeComponent();
        // Runs after InitializeComponent because the grid must exist before its line color can be
        // set.
        ApplyGridStyle();
    }

    public PropertyGrid GetPropertyGrid() {
        return propertyGrid;
    }

    public CueTextBox GetSearchBox() {
        return searchBox;
    }

    public bool IsSearchBoxVisible() {
        return searchBox.Visible;
    }

    public void SetSearchBoxVisible(bool visible) {
        searchBox.Visible = visible;
    }

    public void ApplyGridStyle() {
        propertyGrid.LineColor = Color.WhiteSmoke;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        propertyGrid = new PropertyGrid();
        searchBox = new CueTextBox();
        SuspendLayout();
        propertyGrid.Dock = DockStyle.Fill;
        propertyGrid.Location = new Point(0, 0);
        propertyGrid.Name = StringLookup.o(-85476235);
        propertyGrid.Size = new Size(300, 273);
        propertyGrid.TabIndex = 3;
        propertyGrid.ToolbarVisible = false;
        searchBox.Cue = null;
        searchBox.Dock = DockStyle.Bottom;
        searchBox.Location = new Point(0, 273);
        searchBox.Name = StringLookup.o(-85476282);
        searchBox.Size = new Size(300, 20);
        searchBox.TabIndex = 2;
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(propertyGrid);
        Controls.Add(searchBox);
        Name = StringLookup.o(-85476268);
        Size = new Size(300, 293);
        ResumeLayout(false);
        PerformLayout();
    }
}
