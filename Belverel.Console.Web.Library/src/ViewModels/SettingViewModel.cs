/*
 * Wraps a Setting entity for MVC forms, and every editable property reads and writes straight
 * through to the wrapped instance. The class-level attribute sends form binding through
 * TrimViewModelBinder. Value and ValueSecure both write the same underlying Value, but ValueSecure
 * masks it on read for the Password and Secure types. ToSetting builds a fresh Setting from the
 * current property values instead of returning the wrapped instance.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ModelBinders;

namespace Belverel.Console.Web.Library.ViewModels
{
    [ModelBinder(typeof(TrimViewModelBinder))]
    public class SettingViewModel
    {
        private readonly Setting _Setting;

        public SettingType Type
        {
            get { return _Setting.Type; }
            set { _Setting.Type = value; }
        }

        [Display(Name = "Name")]
        [Required(ErrorMessage = "A Setting Name is required")]
        [StringLength(50)]
        public string Name
        {
            get { return _Setting.Name; }
            set { _Setting.Name = value; }
        }

        [StringLength(255)]
        [Display(Name = "Description")]
        public string Description
        {
            get { return _Setting.Description; }
            set { _Setting.Description = value; }
        }

        [Display(Name = "Value")]
        [StringLength(2000)]
        public string Value
        {
            get { return _Setting.Value; }
            set { _Setting.Value = value; }
        }

        public string ValueSecure
        {
            get
            {
                switch (Type)
                {
                    case SettingType.Password:
                    case SettingType.Secure:
                        // The mask is always eight characters, so its length does not reveal the
                        // length of the stored value.
                        return "********";
                    default:
                        return _Setting.Value;
                }
            }

            set { _Setting.Value = value; }
        }

        public string Token
        {
            get
            {
                // Wraps the name in double braces, so a Name of Host gives {{Host}}, and a null
                // Name gives {{}}.
                return "{{" + _Setting.Name + "}}";
            }
        }

        public bool IsNewSetting
        {
            // A setting counts as new while it has no name, so one made by the parameterless
            // constructor stays new until Name is bound.
            get { return string.IsNullOrEmpty(Name); }
        }

        public SettingViewModel()
        {
            // The default type is String, so ValueSecure shows the value unmasked unless Type is
            // changed.
            _Setting = new Setting { Type = SettingType.String };
        }

        public SettingViewModel(Setting setting)
        {
            _Setting = setting;
        }

        public Setting ToSetting()
        {
            // Builds a separate Setting, so later edits to this view model do not reach the
            // returned entity, and edits to the entity do not reach the view model.
            return new Setting
            {
                Name = Name,
                Type = Type,
                Description = Description,
                Value = Value
            };
        }
    }
}
