/*
 * Wraps one data source provider that is loaded by reflection from an assembly file and class
 * name, and exposes its display metadata, favourite flag, setup UI and configured reader. The
 * provider object is created on first use and then reused, so reading Title, Description, Group or
 * Favourite also triggers the load. Setup takes one of two paths: providers with hasOwnConfig get
 * their cached settings applied and show their own configuration UI, while the rest are shown in a
 * CustomProviderConnectionView built here. On the second path DisplaySetupUI must run before
 * GetDataSourceReader, because the view it creates supplies the reader's parameters.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Connection;

namespace Belverel.DataSync.Studio.Classes
{
    class ProviderDetail
    {
        /// <summary>
        /// Lazily created provider object, shared by every property below once ActualInstance has
        /// loaded it.
        /// </summary>
        private object _theInstance;
        /// <summary>
        /// Generic attribute-driven settings view, created only on the non-hasOwnConfig path of
        /// DisplaySetupUI and reused on later calls.
        /// </summary>
        private CustomProviderConnectionView settings;

        public RecentSettingsManager RecentSettings;
        public string assemblyFileName = "";
        public string className = "";

        public bool hasOwnConfig = false;

        public int SortKey;

        public string Title
        {
            get
            {
                // The metadata comes from a single ProviderInfoAttribute on the provider class;
                // with none, the bare class name is used instead.
                var tmp = Instance.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false) as ProviderInfoAttribute[];
                if (tmp != null && tmp.Length == 1) return tmp[0].Name;
                return this.Instance.GetType().Name;
            }
        }

        public string Description
        {
            get
            {
                var tmp = Instance.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false) as ProviderInfoAttribute[];
                if (tmp != null && tmp.Length == 1) return tmp[0].Description;
                return String.Empty;
            }
        }

        public string Group
        {
            get
            {
                var tmp = Instance.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false) as ProviderInfoAttribute[];
                if (tmp != null && tmp.Length == 1) return tmp[0].Group ?? String.Empty;
                return String.Empty;
            }
        }

        public bool Favourite
        {
            get
            {
                // Favourites are keyed by the provider's full type name, so the flag is shared by
                // every ProviderDetail wrapping the same class.
                return Global.Instance.ApplicationSettings.Favorites.ContainsKey(Instance.GetType().ToString());
            }
            set
            {
                var key = Instance.GetType().ToString();

                if (value)
                {
                    Global.Instance.ApplicationSettings.Favorites.Add(key, key);
                }
                else
                {
                    Global.Instance.ApplicationSettings.Favorites.Remove(key);
                }

                // The setting is saved on both adding and removing, so the change persists at
                // once.
                Global.Instance.ApplicationSettings.Save();
            }
        }

        public object ActualInstance
        {
            get
            {
                // Loads the assembly and creates the class only once; a class name not found in
                // the assembly leaves this null, so loading is tried again on the next access.
                if (_theInstance == null)
                {
                    Assembly sampleAssembly = Assembly.LoadFile(assemblyFileName);
                    _theInstance = sampleAssembly.CreateInstance(this.className);
                }

                return _theInstance;
            }
        }

        public IDataSourceReader Instance
        {
            // Null when the loaded object does not implement IDataSourceReader, and the properties
            // above then fail when they use it.
            get { return this.ActualInstance as IDataSourceReader; }
        }

        public IDataSourceSetup ConfigInstance
        {
            get { return Instance as IDataSourceSetup; }
        }

        public void DisplaySetupUI(Control ctl)
        {
            //show the provider with a custom Configuration screen?
            if (this.hasOwnConfig)
            {
                try
                {
                    //Apply the last saved setting to it
                    var props = this.ActualInstance.GetType().GetProperties();

                    // Each public property marked with a ProviderCacheSettingAttribute that has a
                    // non-empty name is filled from the recent settings under that name.
                    foreach (var info in props)
                    {
                        var cacheable = info.GetCustomAttributes(typeof(ProviderCacheSettingAttribute), true) as ProviderCacheSettingAttribute[];
                        if (cacheable != null && cacheable.Length == 1)
                        {
                            var key = cacheable[0].Name;

                            if (!String.IsNullOrEmpty(key))
                            {
                                // The stored value is converted to the property's own type, so one
                                // cache can serve string, number or other properties.
                                var value = RecentSettings.GetSetting(key, info.PropertyType);

                                //only assign non null values.
                                if (value != null) info.SetValue(this.ActualInstance, value, null);
                            }
                        }
                    }
                }
                catch { }

                this.ConfigInstance.DisplayConfigurationUI(ctl);
                return;
            }

            // The view is kept across calls, so reopening the setup keeps what the user entered.
            if (settings == null)
            {
                settings = new CustomProviderConnectionView();
            }

            // Resizes the view to fill the host control at its top-left corner.
            settings.Font = ctl.Font;
            settings.Size = new Size(ctl.Width, ctl.Height);
            settings.Location = new Point(0, 0);

            //Configure with custom attribute look.
            settings.SetDataSourceObject(this.Instance);
            ctl.Controls.Add(settings);
        }

        public IDataSourceReader GetDataSourceReader()
        {
            // Self-configuring providers build their reader themselves; the others are initialised
            // from the parameters entered in the view.
            if (this.hasOwnConfig) return this.ConfigInstance.GetReader();

            // Requires DisplaySetupUI to have run first, since settings is only created there.
            this.Instance.Initialize(settings.GetDataSourceParameters());

            return this.Instance;
        }

        public bool Validate()
        {
            // Only self-configuring providers validate; the attribute-driven view is always
            // accepted.
            if (this.hasOwnConfig)
            {
                return this.ConfigInstance.Validate();
            }

            return true;
        }
    }
}
