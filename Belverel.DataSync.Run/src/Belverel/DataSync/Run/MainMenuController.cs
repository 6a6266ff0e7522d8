/*
 * Builds and owns the main menu bar and turns clicks on tagged items into one notification
 * carrying the item and its string tag. RebuildMenu empties the strip and fills it again from a
 * MenuLayout sized for the display scale, loading each icon at the strip's DPI. Clicks reach
 * OnItemClicked both from the strip itself and from each top-level menu's drop-down. Items without
 * a tag, which here means the top-level menus and the separators, raise no notification. The View
 * and Tools items are kept in fields so callers can reach them after building.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Belverel.DataSync.Run
{
	internal sealed class MainMenuController
	{
		/// <summary>
		/// Event data for a menu click; the tag is null when the item's Tag is not a string.
		/// </summary>
		public sealed class MenuItemClickedEventArgs : EventArgs
		{
			public MenuItemClickedEventArgs()
			{
			}

			public ToolStripItem GetClickedItem()
			{
				return this.clickedItem;
			}

			public void SetClickedItem(ToolStripItem item)
			{
				this.clickedItem = item;
			}

			public string GetTag()
			{
				return this.tag;
			}

			public void SetTag(string value)
			{
				this.tag = value;
			}

			private ToolStripItem clickedItem;

			private string tag;
		}

		/// <summary>
		/// Sizing rules for one menu build, derived from the display scale passed to the
		/// constructor.
		/// </summary>
		public sealed class MenuLayout
		{
			/// <summary>
			/// Padding is scaled from its field default of 4. Icon size steps with scale: 16 up to
			/// 1.0, 24 above 1.0 and 32 from 2.0 up. Example: scale 1.5 gives 24-pixel icons, and
			/// scale 2.0 gives 32.
			/// </summary>
			public MenuLayout(float scale)
			{
				this.IconSize = 16;
				this.Padding = DpiScaler.ScaleValue(this.Padding, scale);
				if (scale > 1f)
				{
					this.IconSize = 24;
				}
				if (scale >= 2f)
				{
					this.IconSize = 32;
				}
			}

			/// <summary>
			/// Only the left padding is set; the icon size also becomes the strip's image scaling
			/// size, so every image is drawn at that square size.
			/// </summary>
			public void ApplyTo(MenuStrip menuStrip)
			{
				menuStrip.Padding = new Padding(this.Padding, 0, 0, 0);
				menuStrip.ImageScalingSize = new Size(this.IconSize, this.IconSize);
			}

			public ToolStripMenuItem CreateMenuItem(string text)
			{
				return this.CreateMenuItem(text, null, null);
			}

			/// <summary>
			/// Items with no image are shown as text only. The tag is what OnItemClicked passes on,
			/// so an item created without a tag raises nothing when clicked.
			/// </summary>
			public ToolStripMenuItem CreateMenuItem(string text, string tag, Image image)
			{
				return new ToolStripMenuItem(text, image)
				{
					DisplayStyle = ((image == null) ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText),
					Tag = tag
				};
			}

			public ToolStripItem CreateSeparator()
			{
				return new ToolStripSeparator();
			}

			public int IconSize = 16;

			public int Padding = 4;
		}

		/// <summary>
		/// Subscribes to clicks on top-level strip items; drop-down items are subscribed separately
		/// in BuildMenus.
		/// </summary>
		public MainMenuController(MenuStrip menuStrip)
		{
			if (menuStrip == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(-1051512356));
			}
			this.menuStrip = menuStrip;
			this.menuStrip.ItemClicked += new ToolStripItemClickedEventHandler(this.OnItemClicked);
		}

		/// <summary>
		/// Adds the handler with a compare-and-swap loop: the combined delegate is written only if
		/// the field still holds the value that was read, otherwise the read is retried, so adds
		/// and removes racing on other threads are not lost.
		/// </summary>
		public void AddClickedHandler(EventHandler<MainMenuController.MenuItemClickedEventArgs> handler)
		{
			EventHandler<MainMenuController.MenuItemClickedEventArgs> eventHandler = this.itemClicked;
			EventHandler<MainMenuController.MenuItemClickedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<MainMenuController.MenuItemClickedEventArgs>>(ref this.itemClicked, (EventHandler<MainMenuController.MenuItemClickedEventArgs>)Delegate.Combine(eventHandler2, handler), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same retry loop as AddClickedHandler; removing a handler that is not subscribed leaves
		/// the list unchanged.
		/// </summary>
		public void RemoveClickedHandler(EventHandler<MainMenuController.MenuItemClickedEventArgs> handler)
		{
			EventHandler<MainMenuController.MenuItemClickedEventArgs> eventHandler = this.itemClicked;
			EventHandler<MainMenuController.MenuItemClickedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<MainMenuController.MenuItemClickedEventArgs>>(ref this.itemClicked, (EventHandler<MainMenuController.MenuItemClickedEventArgs>)Delegate.Remove(eventHandler2, handler), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public ToolStripMenuItem GetViewMenuItem()
		{
			return this.viewMenuItem;
		}

		private void SetViewMenuItem(ToolStripMenuItem item)
		{
			this.viewMenuItem = item;
		}

		public ToolStripMenuItem GetToolsMenuItem()
		{
			return this.toolsMenuItem;
		}

		private void SetToolsMenuItem(ToolStripMenuItem item)
		{
			this.toolsMenuItem = item;
		}

		/// <summary>
		/// Clicks on items with no tag are dropped here before any handler runs.
		/// </summary>
		private void OnItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem != null && e.ClickedItem.Tag != null)
			{
				ToolStripMenuItem toolStripMenuItem = e.ClickedItem as ToolStripMenuItem;
				if (toolStripMenuItem != null)
				{
					// Hides the drop-down that owns the item, so the menu closes before
					// subscribers run.
					toolStripMenuItem.Owner.Hide();
				}
				// Copied to a local so a removal on another thread between the null check and the
				// call cannot leave a null delegate to invoke.
				EventHandler<MainMenuController.MenuItemClickedEventArgs> eventHandler = this.itemClicked;
				if (eventHandler == null)
				{
					return;
				}
				object obj = sender;
				MenuItemClickedEventArgs args = new MenuItemClickedEventArgs();
				args.SetClickedItem(e.ClickedItem);
				args.SetTag(e.ClickedItem.Tag as string);
				eventHandler.Invoke(obj, args);
			}
		}

		/// <summary>
		/// The strip is emptied first, so a rebuild at a new scale replaces the menus instead of
		/// adding a second set; layout stays suspended while the menus are built.
		/// </summary>
		public void RebuildMenu(float scale)
		{
			this.menuStrip.Items.Clear();
			this.menuStrip.SuspendLayout();
			MenuLayout layout = new MenuLayout(scale);
			layout.ApplyTo(this.menuStrip);
			this.BuildMenus(layout);
			this.menuStrip.ResumeLayout();
		}

		/// <summary>
		/// Creates three untagged top-level menus and subscribes each drop-down's clicks to
		/// OnItemClicked. The View and Tools items are stored in fields and also placed in the
		/// first menu. Called on its own, this method adds menus without clearing the strip, so
		/// RebuildMenu is the path that avoids duplicates.
		/// </summary>
		public void BuildMenus(MenuLayout layout)
		{
			ToolStripMenuItem toolStripMenuItem = layout.CreateMenuItem(ResourceStrings.GetString(-1051512375));
			toolStripMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnItemClicked);
			ToolStripMenuItem toolStripMenuItem2 = layout.CreateMenuItem(ResourceStrings.GetString(-1051512382));
			toolStripMenuItem2.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnItemClicked);
			ToolStripMenuItem toolStripMenuItem3 = layout.CreateMenuItem(ResourceStrings.GetString(-1051512322));
			toolStripMenuItem3.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnItemClicked);
			this.SetViewMenuItem(layout.CreateMenuItem(ResourceStrings.GetString(-1051512341), ResourceStrings.GetString(-1051494777), Image.FromStream(this.OpenImageStream(ResourceStrings.GetString(-1051512296)))));
			this.SetToolsMenuItem(layout.CreateMenuItem(ResourceStrings.GetString(-1051512266), ResourceStrings.GetString(-1051494703), Image.FromStream(this.OpenImageStream(ResourceStrings.GetString(-1051512232)))));
			toolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				layout.CreateMenuItem(ResourceStrings.GetString(-1051512215), ResourceStrings.GetString(-1051494675), Image.FromStream(this.OpenImageStream(ResourceStrings.GetString(-1051512221)))),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051512133), ResourceStrings.GetString(-1051494630), Image.FromStream(this.OpenImageStream(ResourceStrings.GetString(-1051512140)))),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051512113), ResourceStrings.GetString(-1051494540), null),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051498588), ResourceStrings.GetString(-1051494484), null),
				layout.CreateSeparator(),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051512070), ResourceStrings.GetString(-1051494573), Image.FromStream(this.OpenImageStream(ResourceStrings.GetString(-1051512038)))),
				layout.CreateSeparator(),
				this.GetViewMenuItem(),
				this.GetToolsMenuItem(),
				layout.CreateSeparator(),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051511975), ResourceStrings.GetString(-1051494646), Image.FromStream(this.OpenImageStream(ResourceStrings.GetString(-1051511982)))),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051511955), ResourceStrings.GetString(-1051494554), null),
				layout.CreateSeparator(),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051511909), ResourceStrings.GetString(-1051494598), null)
			});
			toolStripMenuItem2.DropDownItems.AddRange(new ToolStripItem[]
			{
				layout.CreateMenuItem(ResourceStrings.GetString(-1051498096), ResourceStrings.GetString(-1051494417), null),
				layout.CreateSeparator(),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051497437), ResourceStrings.GetString(-1051494450), null),
				layout.CreateSeparator(),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051511916), ResourceStrings.GetString(-1051496441), null)
			});
			toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[]
			{
				layout.CreateMenuItem(ResourceStrings.GetString(-1051511883), ResourceStrings.GetString(-1051496429), null),
				layout.CreateSeparator(),
				layout.CreateMenuItem(ResourceStrings.GetString(-1051499204), ResourceStrings.GetString(-1051494433), null)
			});
			this.menuStrip.Items.AddRange(new ToolStripMenuItem[]
			{
				toolStripMenuItem,
				toolStripMenuItem2,
				toolStripMenuItem3
			});
		}

		/// <summary>
		/// Icons are requested at the strip's current DeviceDpi, so a rebuild after a DPI change
		/// loads images for the new density.
		/// </summary>
		protected Stream OpenImageStream(string name)
		{
			return ImageListFactory.GetImageStream(name, this.menuStrip.DeviceDpi);
		}

		/// <summary>
		/// Delegate list changed only by AddClickedHandler and RemoveClickedHandler, and read once
		/// per click.
		/// </summary>
		private EventHandler<MainMenuController.MenuItemClickedEventArgs> itemClicked;

		private readonly MenuStrip menuStrip;

		/// <summary>
		/// Replaced on each BuildMenus call and null until the menus are first built; the same
		/// applies to the Tools item below.
		/// </summary>
		private ToolStripMenuItem viewMenuItem;

		private ToolStripMenuItem toolsMenuItem;
	}
}
