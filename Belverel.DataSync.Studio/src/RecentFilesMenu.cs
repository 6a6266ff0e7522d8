/*
 * Builds the main menu strip. Four top-level menus each route clicks in their own drop-down to the
 * base OnItemClicked, are filled with items whose text, second argument and image come from
 * StringLookup and LoadImageStream, and are added to menuStrip in order. A fifth menu is nested
 * inside the third. The recent-files submenu is kept in a field, and PopulateMenu must run before
 * PopulateRecentFiles because that method reads the field without a null check.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class RecentFilesMenu : MenuBuilder
{
    /// <summary>
    /// Set only by PopulateMenu. It is the submenu that PopulateRecentFiles refills, placed inside
    /// the first top-level menu.
    /// </summary>
    private ToolStripMenuItem recentFilesItem;

    public RecentFilesMenu(MenuStrip menuStrip) : base(menuStrip)
    {
    }

    public ToolStripMenuItem FirstMenuItem()
    {
        return this.recentFilesItem;
    }

    private void SetFirstMenuItem(ToolStripMenuItem item)
    {
        this.recentFilesItem = item;
    }

    /// <summary>
    /// Replaces the submenu's children with one item per string, in array order, each carrying the
    /// same tag. An empty array leaves the submenu empty.
    /// </summary>
    public void PopulateRecentFiles(string[] files)
    {
        // Clearing first stops repeated calls from piling up old entries.
        this.FirstMenuItem().DropDownItems.Clear();
        // The click handler is removed before it is added, so one click runs
        // OnRecentFileClicked once however many times this is called.
        this.FirstMenuItem().DropDownItemClicked -= new ToolStripItemClickedEventHandler(this.OnRecentFileClicked);
        this.FirstMenuItem().DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnRecentFileClicked);
        foreach (string text in files)
        {
            this.FirstMenuItem().DropDownItems.Add(new ToolStripMenuItem(text)
            {
                Tag = StringLookup.o(-85464153)
            });
        }
    }

    /// <summary>
    /// Hides the drop-down that contains the recent-files submenu, then forwards the click to the
    /// same base handler the top-level menus use.
    /// </summary>
    private void OnRecentFileClicked(object sender, ToolStripItemClickedEventArgs e)
    {
        this.FirstMenuItem().Owner.Hide();
        base.OnItemClicked(sender, e);
    }

    /// <summary>
    /// Builds every menu in one pass. Items are created first, then grouped with separators, and
    /// only the four top-level menus are attached to the strip at the end.
    /// </summary>
    public override void PopulateMenu(MenuBuilder.MenuLayout layout)
    {
        // Each top-level menu gets its own handler, because a click is raised on the drop-down
        // that directly holds the clicked item.
        ToolStripMenuItem toolStripMenuItem = layout.CreateMenuItem(StringLookup.o(-85515424));
        toolStripMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(base.OnItemClicked);
        ToolStripMenuItem toolStripMenuItem2 = layout.CreateMenuItem(StringLookup.o(-85515403));
        toolStripMenuItem2.DropDownItemClicked += new ToolStripItemClickedEventHandler(base.OnItemClicked);
        ToolStripMenuItem toolStripMenuItem3 = layout.CreateMenuItem(StringLookup.o(-85515442));
        toolStripMenuItem3.DropDownItemClicked += new ToolStripItemClickedEventHandler(base.OnItemClicked);
        ToolStripMenuItem toolStripMenuItem4 = layout.CreateMenuItem(StringLookup.o(-85515454));
        toolStripMenuItem4.DropDownItemClicked += new ToolStripItemClickedEventHandler(base.OnItemClicked);
        // Unlike its siblings, the recent-files submenu is created with null second and third
        // arguments and gets no click handler here; PopulateRecentFiles attaches one.
        this.SetFirstMenuItem(layout.CreateMenuItem(StringLookup.o(-85515433), null, null));
        // First menu, in display order. Separators split it into groups, and the recent-files
        // submenu sits between two separators near the end. Items whose third argument is null get
        // no image from this code.
        toolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
        {
            layout.CreateMenuItem(StringLookup.o(-85492948), StringLookup.o(-85464200), Image.FromStream(base.LoadImageStream(StringLookup.o(-85492954)))),
            layout.CreateMenuItem(StringLookup.o(-85515488), StringLookup.o(-85464247), Image.FromStream(base.LoadImageStream(StringLookup.o(-85492973)))),
            layout.CreateMenuItem(StringLookup.o(-85515468), StringLookup.o(-85464263), Image.FromStream(base.LoadImageStream(StringLookup.o(-85494084)))), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85515518), StringLookup.o(-85464987), Image.FromStream(base.LoadImageStream(StringLookup.o(-85515294)))), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85488031), StringLookup.o(-85464870), null), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85515359), StringLookup.o(-85464231), Image.FromStream(base.LoadImageStream(StringLookup.o(-85492769)))),
            layout.CreateMenuItem(StringLookup.o(-85515339), StringLookup.o(-85464095), null), layout.CreateSeparator(),
            this.FirstMenuItem(), layout.CreateSeparator(), layout.CreateMenuItem(StringLookup.o(-85460662), StringLookup.o(-85464077), null),
            layout.CreateSeparator(), layout.CreateMenuItem(StringLookup.o(-85515381), StringLookup.o(-85464279), null)
        });
        // Second menu: two items with images, a separator, then one item without an image.
        toolStripMenuItem2.DropDownItems.AddRange(new ToolStripItem[]
        {
            layout.CreateMenuItem(StringLookup.o(-85515361), StringLookup.o(-85464902), Image.FromStream(base.LoadImageStream(StringLookup.o(-85491840)))),
            layout.CreateMenuItem(StringLookup.o(-85516190), StringLookup.o(-85465018), Image.FromStream(base.LoadImageStream(StringLookup.o(-85516222)))), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85482349), StringLookup.o(-85464657), null)
        });
        // This menu is never added to the strip; it becomes a submenu of the third menu. It wires
        // its own handler so that clicks on its children reach OnItemClicked.
        ToolStripMenuItem toolStripMenuItem5 = layout.CreateMenuItem(StringLookup.o(-85516280));
        toolStripMenuItem5.DropDownItemClicked += new ToolStripItemClickedEventHandler(base.OnItemClicked);
        toolStripMenuItem5.DropDownItems.AddRange(new ToolStripItem[]
        {
            layout.CreateMenuItem(StringLookup.o(-85516258), StringLookup.o(-85465509), Image.FromStream(base.LoadImageStream(StringLookup.o(-85516063)))),
            layout.CreateMenuItem(StringLookup.o(-85516113), StringLookup.o(-85465119), null)
        });
        // The third menu is filled in three AddRange calls so the middle group can be left out.
        toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[]
        {
            layout.CreateMenuItem(StringLookup.o(-85485523), StringLookup.o(-85465538), null),
            layout.CreateMenuItem(StringLookup.o(-85484790), StringLookup.o(-85465053), null),
            layout.CreateMenuItem(StringLookup.o(-85516111), StringLookup.o(-85465417), null),
            layout.CreateMenuItem(StringLookup.o(-85483212), StringLookup.o(-85465484), null),
            layout.CreateMenuItem(StringLookup.o(-85516130), StringLookup.o(-85464687), null),
            layout.CreateMenuItem(StringLookup.o(-85515935), StringLookup.o(-85465381), null),
            layout.CreateMenuItem(StringLookup.o(-85515965), StringLookup.o(-85464804), null),
            layout.CreateMenuItem(StringLookup.o(-85515991), StringLookup.o(-85465575), null),
            layout.CreateMenuItem(StringLookup.o(-85516022), StringLookup.o(-85465060), null),
            layout.CreateMenuItem(StringLookup.o(-85486055), StringLookup.o(-85465448), null), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85515797), StringLookup.o(-85465970), Image.FromStream(base.LoadImageStream(StringLookup.o(-85515838)))),
            layout.CreateSeparator(), toolStripMenuItem5,
            layout.CreateMenuItem(StringLookup.o(-85515874), StringLookup.o(-85464103), Image.FromStream(base.LoadImageStream(StringLookup.o(-85516695)))),
            layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85478257), StringLookup.o(-85464602), Image.FromStream(base.LoadImageStream(StringLookup.o(-85516706))))
        });
        // This check reads the architecture of the running process, not of the machine. On Arm64
        // processes this separator and item are omitted, so the third menu goes straight to its
        // final group.
        if (RuntimeInformation.ProcessArchitecture != Architecture.Arm64)
        {
            toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[]
            {
                layout.CreateSeparator(),
                layout.CreateMenuItem(StringLookup.o(-85516789), StringLookup.o(-85464839), Image.FromStream(base.LoadImageStream(StringLookup.o(-85516568))))
            });
        }

        // Final group of the third menu, appended after the optional group whether or not that
        // group was added.
        toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[]
        {
            layout.CreateSeparator(), layout.CreateMenuItem(StringLookup.o(-85516600), StringLookup.o(-85465145), null),
            layout.CreateMenuItem(StringLookup.o(-85516633), StringLookup.o(-85464742), null), layout.CreateMenuItem(StringLookup.o(-85516661), StringLookup.o(-85465193), null),
            layout.CreateSeparator(), layout.CreateMenuItem(StringLookup.o(-85483567), StringLookup.o(-85465153), null),
            layout.CreateSeparator(), layout.CreateMenuItem(StringLookup.o(-85489107), StringLookup.o(-85465871), null),
            layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85516440), StringLookup.o(-85465999), Image.FromStream(base.LoadImageStream(StringLookup.o(-85474340)))),
            layout.CreateSeparator(), layout.CreateMenuItem(StringLookup.o(-85487582), StringLookup.o(-85465219), null)
        });
        // Fourth menu: five items split into four groups by separators, with no images.
        toolStripMenuItem4.DropDownItems.AddRange(new ToolStripItem[]
        {
            layout.CreateMenuItem(StringLookup.o(-85516428), StringLookup.o(-85464167), null),
            layout.CreateMenuItem(StringLookup.o(-85516476), StringLookup.o(-85464209), null), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85516500), StringLookup.o(-85466023), null), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85516492), StringLookup.o(-85465274), null), layout.CreateSeparator(),
            layout.CreateMenuItem(StringLookup.o(-85516515), StringLookup.o(-85466081), null)
        });
        // Strip order is fixed here; the recent-files submenu and the nested fifth menu are
        // reached only through these four menus.
        this.menuStrip.Items.AddRange(new ToolStripItem[]
        {
            toolStripMenuItem, toolStripMenuItem2, toolStripMenuItem3, toolStripMenuItem4
        });
    }
}
