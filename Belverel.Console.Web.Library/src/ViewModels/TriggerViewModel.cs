/*
 * Wraps a Trigger for editing. Every data property reads and writes the wrapped entity directly,
 * so ToTrigger hands back the same edited instance. Dates are stored in UTC on the entity and
 * shown in local time through the TimeZoneManager. Enabled is a boolean view over Status. Form
 * binding for this type goes through TimezoneModelBinder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ModelBinders;

namespace Belverel.Console.Web.Library.ViewModels
{
    [ModelBinder(typeof(TimezoneModelBinder<TriggerViewModel>))]
    public class TriggerViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly Trigger _Trigger;

        /// <summary>
        /// List for the dependency picker; it is held only on the view model and is not stored on
        /// the trigger.
        /// </summary>
        public SelectList DependencyList { get; set; }

        public int ID
        {
            get => _Trigger.ID;
            set => _Trigger.ID = value;
        }

        /// <summary>
        /// Name is required and limited to 50 characters.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Name
        {
            get => _Trigger.Name;
            set => _Trigger.Name = value;
        }

        public TriggerStatus Status
        {
            get => _Trigger.Status;
            set => _Trigger.Status = value;
        }

        public string Type
        {
            get => _Trigger.Type;
            set => _Trigger.Type = value;
        }

        public string ConfigurationData
        {
            get => _Trigger.ConfigurationData;
            set => _Trigger.ConfigurationData = value;
        }

        [Display(Name = "Execute On")]
        public string DependencyName
        {
            get => _Trigger.DependencyName;
            set => _Trigger.DependencyName = value;
        }

        [AllowHtmlAttribute()]
        public string Content1
        {
            get => _Trigger.Content1;
            set => _Trigger.Content1 = value;
        }

        public DateTime? LastRun
        {
            get => _TimeZoneManager.ToLocal(_Trigger.LastRun);
            set => _Trigger.LastRun = _TimeZoneManager.ToUtc(value);
        }

        public long CurrentValue
        {
            get => _Trigger.CurrentValue;
            set => _Trigger.CurrentValue = value;
        }

        public long PreviousValue
        {
            get => _Trigger.PreviousValue;
            set => _Trigger.PreviousValue = value;
        }

        public DateTime? Created
        {
            get => _TimeZoneManager.ToLocal(_Trigger.Created);
            set => _Trigger.Created = _TimeZoneManager.ToUtc(value);
        }

        public DateTime? Updated
        {
            get => _TimeZoneManager.ToLocal(_Trigger.Updated);
            set => _Trigger.Updated = _TimeZoneManager.ToUtc(value);
        }

        public string CreatedBy
        {
            get => _Trigger.CreatedBy;
            set => _Trigger.CreatedBy = value;
        }

        public string UpdatedBy
        {
            get => _Trigger.UpdatedBy;
            set => _Trigger.UpdatedBy = value;
        }

        /// <summary>
        /// Reads true only when Status is Enabled, so any other status shows as disabled; setting
        /// false always writes Disabled and replaces whatever status was there.
        /// </summary>
        [Display(Name = "Trigger Enabled")]
        public bool Enabled
        {
            get => Status == TriggerStatus.Enabled;
            set => Status = value ? TriggerStatus.Enabled : TriggerStatus.Disabled;
        }


        /// <summary>
        /// Starts with a fresh, empty Trigger, the same result as NewTrigger.
        /// </summary>
        public TriggerViewModel(TimeZoneManager timeZoneManager)
        {
            _TimeZoneManager = timeZoneManager;
            _Trigger = new Trigger();
        }

        public TriggerViewModel(TimeZoneManager timeZoneManager, Trigger trigger)
        {
            _TimeZoneManager = timeZoneManager;
            _Trigger = trigger;
        }

        /// <summary>
        /// Returns the wrapped instance itself, so later edits through this view model still reach
        /// it.
        /// </summary>
        public Trigger ToTrigger() => _Trigger;
        public static TriggerViewModel NewTrigger(TimeZoneManager timeZoneManager) => new TriggerViewModel(timeZoneManager, new Trigger());
    }
}
