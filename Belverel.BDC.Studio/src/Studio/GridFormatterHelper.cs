/*
 * Static routines that format a DataGridView whose columns are already in place, with one routine
 * for each kind of grid. Each one walks the columns by index. It first applies the readOnly flag
 * to every column, then matches the column's Name to set a header and width, hide the column, or
 * swap it in place for a link column bound to the same data property. Link columns are then forced
 * read-only, so their values can't be edited even when readOnly is false. FormatActionGrid and
 * FormatAssociationsGrid hide unmatched columns, and the other routines leave them as they were.
 * With zero columns, every routine does nothing.
 */
using System;
using System.Windows.Forms;

namespace Belverel.BDC.Studio
{
    public class GridFormatterHelper
    {
        /// <summary>
        /// Action grid that leaves only Url and Name visible; the default branch hides every other
        /// column, so a bound object with many properties still shows just these two.
        /// </summary>
        public static void FormatActionGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                // Applied to every column before the name match, so a case below can override it,
                // as the link case does.
                dg.Columns[i].ReadOnly = readOnly;
                // The string switch compares the Name exactly and case-sensitively; a column named
                // "url" would fall to the default branch and be hidden.
                switch (dg.Columns[i].Name)
                {
                    case "Url":
                        {
                            dg.Columns[i].HeaderText = "Url";
                            dg.Columns[i].Width = 100;
                            break;
                        }
                    case "Name":
                        {
                            // A new link column takes the text column's place at the same index,
                            // so the value shows as a clickable link.
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            // Only the binding is carried over; the header, width and read-only
                            // state of the old column are set again on the new one below.
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            // Each cell's link text comes from its own bound value instead of the
                            // column's shared Text.
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            // Giving visited links the normal link colour keeps a clicked link
                            // looking the same.
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Name";
                            // Replacing at the same index keeps ColumnCount unchanged, so the loop
                            // neither skips nor repeats a column.
                            // Width and read-only are set on the inserted column; values set on
                            // the removed one before the swap are lost.
                            dg.Columns[i].Width = 140;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            dg.Columns[i].Visible = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Column grid that shows the key and title flags under spaced headers; unmatched columns
        /// keep their bound header and stay visible.
        /// </summary>
        public static void FormatColumnGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "IsTitle":
                        {
                            
                            dg.Columns[i].HeaderText = "Title Column";
                            dg.Columns[i].Width = 75;
                            break;
                        }
                    case "IsKey":
                        {
                            dg.Columns[i].HeaderText = "Key Column";
                            dg.Columns[i].Width = 75;
                            break;
                        }
                    case "DisplayName":
                        {
                            dg.Columns[i].HeaderText = "Display Name";
                            dg.Columns[i].Width = 140;
                            break;
                        }
                    case "SystemTypeName":
                        {
                            dg.Columns[i].HeaderText = "Data Type";
                            dg.Columns[i].Width = 100;
                            break;
                        }
                    case "OriginalName":
                        {
                            // Same in-place link swap as in FormatActionGrid; with readOnly false
                            // the other columns stay editable, but Original Name does not, because
                            // its link column is set read-only below.
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Original Name";
                            dg.Columns[i].Width = 140;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Differs from FormatColumnGrid only in hiding the IsKey and IsTitle flag columns instead
        /// of labelling them.
        /// </summary>
        public static void FormatColumnGridSimple(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    // Both names reach the same hiding branch through fall-through from an empty
                    // case label.
                    case "IsKey":
                    case "IsTitle":
                        {
                            dg.Columns[i].Visible = false;
                            break;
                        }
                    case "DisplayName":
                        {
                            dg.Columns[i].HeaderText = "Display Name";
                            dg.Columns[i].Width = 140;
                            break;
                        }
                    case "SystemTypeName":
                        {
                            dg.Columns[i].HeaderText = "Data Type";
                            dg.Columns[i].Width = 100;
                            break;
                        }
                    case "OriginalName":
                        {
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Original Name";
                            dg.Columns[i].Width = 140;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Method grid: IsCollection is hidden, Name becomes a 150-pixel link column, and every
        /// other column keeps its bound header and visibility.
        /// </summary>
        public static void FormatMethodGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "IsCollection":
                        {
                            dg.Columns[i].Visible = false;
                            break;
                        }
                    case "Name":
                        {
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Name";
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Property grid without links: Name stays a plain text column but is still forced
        /// read-only, so with readOnly false only Value and unmatched columns can be edited.
        /// </summary>
        public static void FormatPropertiesGridSimple(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "Value":
                        {
                            // Narrower than the 380 pixels that FormatPropertiesGrid gives Value.
                            dg.Columns[i].Width = 100;
                            break;
                        }
                    case "SystemTypeName":
                        {
                            dg.Columns[i].Visible = false;
                            break;
                        }
                    case "Name":
                        {
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same columns as FormatPropertiesGridSimple, but Name becomes a link column and Value is
        /// 380 pixels wide.
        /// </summary>
        public static void FormatPropertiesGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "Value":
                        {
                            dg.Columns[i].Width = 380;
                            break;
                        }
                    case "SystemTypeName":
                        {
                            dg.Columns[i].Visible = false;
                            break;
                        }
                    case "Name":
                        {
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Name";
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Input-parameter grid: the entity and type columns are hidden, three columns get spaced
        /// headers and Name becomes a link, and every matched column is given 120 pixels.
        /// </summary>
        public static void FormatInputParametersGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "IdentifierEntityName":
                        {
                            dg.Columns[i].Visible = false;
                            // The width only shows if the column is made visible again later.
                            dg.Columns[i].Width = 120;
                            break;
                        }
                    case "SystemTypeName":
                        {
                            dg.Columns[i].Visible = false;
                            dg.Columns[i].Width = 120;
                            break;
                        }
                    case "IdentifierName":
                        {
                            dg.Columns[i].HeaderText = "Identifier Name";
                            dg.Columns[i].Width = 120;
                            break;
                        }
                    case "DefaultValue":
                        {
                            dg.Columns[i].HeaderText = "Default Value";
                            dg.Columns[i].Width = 120;
                            break;
                        }
                    case "AssociatedFilter":
                        {
                            dg.Columns[i].HeaderText = "Associated Filter";
                            dg.Columns[i].Width = 120;
                            break;
                        }
                    case "Name":
                        {
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Name";
                            dg.Columns[i].Width = 120;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Filter grid: Name becomes a link column and Type is read-only whatever readOnly says, so
        /// with readOnly false only unmatched columns are editable.
        /// </summary>
        public static void FormatFilterGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "Name":
                        {
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Name";
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            dg.Columns[i].Width = 150;
                            break;
                        }
                    case "Type":
                        {
                            // Set after the loop-wide readOnly assignment, so this overrides it
                            // for Type alone.
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Association grid: like FormatActionGrid, it hides every unmatched column, leaving only
        /// Name and Source Entity visible.
        /// </summary>
        public static void FormatAssociationsGrid(DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = readOnly;
                switch (dg.Columns[i].Name)
                {
                    case "Name":
                        {
                            DataGridViewLinkColumn l = new DataGridViewLinkColumn();
                            l.DataPropertyName = dg.Columns[i].DataPropertyName;
                            // Swapped in before the link settings: under Mono the link column setters need
                            // the column to be in a grid already.
                            dg.Columns.RemoveAt(i);
                            dg.Columns.Insert(i, l);
                            l.UseColumnTextForLinkValue = false;
                            l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                            l.VisitedLinkColor = l.LinkColor;
                            l.HeaderText = "Name";
                            // Unlike the other routines, this one also gives the new column the
                            // Name "Name", so it can still be looked up by that name in the
                            // Columns collection.
                            l.Name = "Name";
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            dg.Columns[i].Width = 150;
                            break;
                        }
                    case "SourceEntityName":
                        {
                            dg.Columns[i].Width = 150;
                            dg.Columns[i].ReadOnly = true;
                            // Header is set after width and read-only; the order doesn't matter
                            // here because the column is not replaced.
                            dg.Columns[i].HeaderText = "Source Entity";
                            break;
                        }
                    default:
                        {
                            dg.Columns[i].Visible = false;
                            break;
                        }
                }
            }
        }
    }
}
