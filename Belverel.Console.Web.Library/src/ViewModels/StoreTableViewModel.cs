/*
 * Presents a StoreTable for display and editing, reading and writing most values straight through
 * to the wrapped entity, so changes made here alter that entity. Dates are held in UTC, converted
 * to local time through the TimeZoneManager on every get and back to UTC on every set.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;


namespace Belverel.Console.Web.Library.ViewModels
{
    public class StoreTableViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly StoreTable _StoreTable;
        /// <summary>
        /// Held on the view model, not on the entity, but kept in UTC like the entity's dates.
        /// </summary>
        private DateTime? _LastDataChanged;

        public int ID
        {
            get => _StoreTable.ID;
            set => _StoreTable.ID = value;
        }

        public string Name
        {
            get => _StoreTable.Name;
            set => _StoreTable.Name = value;
        }

        public string TableName
        {
            get => _StoreTable.TableName;
            set => _StoreTable.TableName = value;
        }

        public string Content1
        {
            get => _StoreTable.Content1;
            set => _StoreTable.Content1 = value;
        }


        public DateTime Created
        {
            get => _TimeZoneManager.ToLocal(_StoreTable.Created);
            set => _StoreTable.Created = _TimeZoneManager.ToUtc(value);
        }


        public DateTime Updated
        {
            get => _TimeZoneManager.ToLocal(_StoreTable.Updated);
            set => _StoreTable.Updated = _TimeZoneManager.ToUtc(value);
        }

        public DateTime? LastDataChanged
        {
            get => _TimeZoneManager.ToLocal(_LastDataChanged);
            set => _LastDataChanged = _TimeZoneManager.ToUtc(value);
        }

        /// <summary>
        /// Set only by the three-argument constructor; otherwise it stays 0.
        /// </summary>
        public int RowCount { get; set; }

        public IEnumerable<SelectListItem> DataTypes { get; set; }

        /// <summary>
        /// Starts as an empty list, so views can enumerate it without a null check.
        /// </summary>
        public IList<StoreTableColumn> Columns { get; set; } = new List<StoreTableColumn>();

        /// <summary>
        /// Neither argument is checked; with a null table every pass-through property throws when
        /// accessed.
        /// </summary>
        public StoreTableViewModel(TimeZoneManager timeZoneManager, StoreTable table)
        {
            _TimeZoneManager = timeZoneManager;
            _StoreTable = table;
        }

        public StoreTableViewModel(TimeZoneManager timeZoneManager, StoreTable table, int count)
        {
            _TimeZoneManager = timeZoneManager;
            _StoreTable = table;
            RowCount = count;
        }
    }
}
