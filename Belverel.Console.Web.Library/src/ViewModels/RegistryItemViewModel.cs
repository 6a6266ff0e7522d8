/*
 * Wraps a RegistryItem for MVC views and binding. The editable fields write straight into the
 * wrapped entity, while the audit fields are read-only and their dates are converted to local time
 * on read. Both constructors need a TimeZoneManager, so RegistryItemViewModelBinder builds the
 * instance itself: it reads the controller's public TimeZoneManager property by reflection and
 * returns a view model over a blank RegistryItem, which the default binder then fills through the
 * setters. ToRegistryItem returns that same wrapped entity, and IsValidName checks a name against
 * a fixed set of forbidden characters.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    [Serializable]
    [ModelBinder(typeof(RegistryItemViewModelBinder))]
    public class RegistryItemViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        /// <summary>
        /// Backing store for all properties; setters change this entity directly, and
        /// ToRegistryItem returns it unchanged.
        /// </summary>
        private readonly RegistryItem _RegistryItem;

        #region Properties

        /// <summary>
        /// Key
        /// </summary>
        public string Key
        {
            get { return _RegistryItem.Key; }
            set { _RegistryItem.Key = value; }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _RegistryItem.Name; }
            set { _RegistryItem.Name = value; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return _RegistryItem.Description; }
            set { _RegistryItem.Description = value; }
        }

        /// <summary>
        /// Data Type
        /// </summary>
        public string DataType
        {
            get { return _RegistryItem.DataType; }
            set { _RegistryItem.DataType = value; }
        }

        /// <summary>
        /// Configuration
        /// </summary>
        public string Configuration
        {
            get { return _RegistryItem.Configuration; }
            set { _RegistryItem.Configuration = value; }
        }

        /// <summary>
        /// Created
        /// </summary>
        public DateTime? Created
        {
            // Created, Updated and their authors have no setters, so binding cannot overwrite the
            // audit fields.
            get { return _TimeZoneManager.ToLocal(_RegistryItem.Created); }
        }

        /// <summary>
        /// Updated
        /// </summary>
        public DateTime? Updated
        {
            get { return _TimeZoneManager.ToLocal(_RegistryItem.Updated); }
        }

        /// <summary>
        /// Created By
        /// </summary>
        public string CreatedBy
        {
            get { return _RegistryItem.CreatedBy; }
        }

        /// <summary>
        /// Updated By
        /// </summary>
        public string UpdatedBy
        {
            get { return _RegistryItem.UpdatedBy; }
        }

        // Less Common
        public string CreatedLabelTitle
        {
            // Hover text of author plus full local timestamp, and a short-date label below; both
            // are null when the date is missing.
            get { return !Created.HasValue ? null : string.Format("{0} on {1}", CreatedBy, Created); }
        }

        public string CreatedLabel
        {
            get { return !Created.HasValue ? null : Created.Value.ToShortDateString(); }
        }

        public string UpdatedLabelTitle
        {
            get { return !Updated.HasValue ? null : string.Format("{0} on {1}", UpdatedBy, Updated); }
        }

        public string UpdatedLabel
        {
            get { return !Updated.HasValue ? null : Updated.Value.ToShortDateString(); }
        }

        #endregion

        /// <summary>
        /// RegistryItemViewModel
        /// </summary>
        public RegistryItemViewModel(TimeZoneManager timeZoneManager)
        {
            // Used by the model binder; the blank entity gets its values from the bound form
            // fields afterwards.
            _TimeZoneManager = timeZoneManager;
            _RegistryItem = new RegistryItem();
        }

        /// <summary>
        /// RegistryItemViewModel
        /// </summary>
        /// <param name="timeZoneManager"></param>
        /// <param name="registryItem"></param>
        public RegistryItemViewModel(TimeZoneManager timeZoneManager, RegistryItem registryItem)
        {
            _TimeZoneManager = timeZoneManager;
            _RegistryItem = registryItem;
        }

        /// <summary>
        /// To Registry Entity
        /// </summary>
        /// <returns></returns>
        public RegistryItem ToRegistryItem()
        {
            // Returns the wrapped instance, so it carries every value set through this view model.
            return _RegistryItem;
        }

        /// <summary>
        /// New RegistryItem
        /// </summary>
        /// <param name="timeZoneManager"></param>
        /// <returns></returns>
        public static RegistryItemViewModel NewRegistryItem(TimeZoneManager timeZoneManager)
        {
            // Same result as the one-argument constructor, offered as a named factory for new
            // items.
            return new RegistryItemViewModel(timeZoneManager, new RegistryItem());
        }

        /// <summary>
        /// Is Valid Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsValidName(string name)
        {
            // Null or empty names are rejected before the pattern is tried.
            if (!string.IsNullOrEmpty(name))
            {
                // Accepts one or more characters, none of which may be < > : ; , ? " * | / or \;
                // for example "Mail.Host" passes and "a/b" fails.
                return Regex.IsMatch(name, @"^[^<>:;,?""*|/\\]+$");
            }

            return false;
        }
    }

    /// <summary>
    /// Builds RegistryItemViewModel instances with the controller's TimeZoneManager, so property
    /// binding has an object to fill.
    /// </summary>
    public class RegistryItemViewModelBinder : DefaultModelBinder
    {
        protected override object CreateModel(ControllerContext controllerContext, ModelBindingContext bindingContext, Type modelType)
        {
            // Restricts the lookup to a public instance property read, matching how the
            // TimeZoneManager is fetched below.
            const BindingFlags flags = BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.Instance;
            var controller = controllerContext.Controller;

            // Get the TimeZoneManager using reflection.
            var timeZoneManager = controller.GetType().InvokeMember("TimeZoneManager", flags, null, controller, null) as TimeZoneManager;

            // The "as" cast yields null when the property value is null or not a TimeZoneManager,
            // sending control to the default creation path.
            if (timeZoneManager != null)
                return new RegistryItemViewModel(timeZoneManager);

            // Default Behavior
            return base.CreateModel(controllerContext, bindingContext, modelType);
        }
    }
}
