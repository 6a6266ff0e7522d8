/*
 * Builds two case-insensitive catalogues of handler types, one for trigger handlers and one for
 * step handlers, once in the constructor. It loads two fixed assemblies by name and, when settings
 * report the system as configured, each stored step-handler assembly the data service returns.
 * Each assembly marked with the matching assembly-level attribute is scanned. Each subclass
 * carrying a DesignerAttribute is recorded under its simple type name, with the display name and
 * description taken from the first such attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library
{
    public class DiscoveryService : IDiscoveryService
    {
        public Dictionary<string, DiscoveryItem> TriggerHandlers { get; private set; }
        public Dictionary<string, DiscoveryItem> StepHandlers { get; private set; }

        public DiscoveryService(IDataService dataService, ISettings settingsDataService, ILogService logService)
        {
            TriggerHandlers = new Dictionary<string, DiscoveryItem>(StringComparer.OrdinalIgnoreCase);
            StepHandlers = new Dictionary<string, DiscoveryItem>(StringComparer.OrdinalIgnoreCase);

            List<Assembly> assemblies = new List<Assembly>();
            assemblies.Add(Assembly.Load("Belverel.Console.Handlers"));
            assemblies.Add(Assembly.Load("Belverel.Console.Triggers"));

            // Without configuration only the two fixed assemblies are scanned; a stored entry
            // whose content comes back null is skipped.
            if (settingsDataService.IsConfigured)
            {
                foreach (StepHandlerAssembly sh in dataService.StepHandlerAssemblyGetList())
                {
                    var item = dataService.StepHandlerAssemblyGetAssembly(sh.ID);
                    if (item != null)
                    {
                        assemblies.Add(Assembly.Load(item));
                    }
                }
            }

            // Assembly.Load calls above sit outside any try, so their failures propagate out of
            // the constructor. Here only ReflectionTypeLoadException is caught; it is logged with
            // the assembly name and the loop moves on. Triggers registered before a failure in the
            // step scan of the same assembly stay registered.
            foreach (Assembly a in assemblies)
            {
                try
                {
                    if (a.GetCustomAttributes(typeof(TriggerHandlerAssemblyAttribute), true).Length > 0)
                    {
                        DiscoverTriggers(a);
                    }

                    if (a.GetCustomAttributes(typeof(StepHandlerAssemblyAttribute), true).Length > 0)
                    {
                        DiscoverSteps(a);
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    logService.LogEvent(LogSeverity.Error, "DiscoveryService", $"[{a.FullName}], {ex.Message}", ex.StackTrace);
                }
            }
        }

        private void DiscoverTriggers(Assembly assembly)
        {
            // GetTypes throws ReflectionTypeLoadException before any type is registered when some
            // type in the assembly can't load. IsSubclassOf excludes TriggerHandler itself but
            // includes indirect subclasses.
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(TriggerHandler)))
                {
                    DesignerAttribute[] attributes = (DesignerAttribute[])type.GetCustomAttributes(typeof(DesignerAttribute), true);
                    if (attributes.Length > 0)
                    {
                        // Keys are simple type names compared without case, so the first assembly
                        // in load order wins and a same-named type from a later assembly, even in
                        // another namespace, is ignored.
                        if (!TriggerHandlers.ContainsKey(type.Name))
                        {
                            TriggerHandlers.Add(type.Name, new DiscoveryItem
                                                               {
                                                                   Name = type.Name,
                                                                   DisplayName = attributes[0].DisplayName,
                                                                   Description = attributes[0].Description,
                                                                   Type = type
                                                               });
                        }
                    }
                }
            }
        }

        private void DiscoverSteps(Assembly assembly)
        {
            // Same rules as DiscoverTriggers, applied to StepHandler subclasses and the
            // StepHandlers map.
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(StepHandler)))
                {
                    DesignerAttribute[] attributes = (DesignerAttribute[])type.GetCustomAttributes(typeof(DesignerAttribute), true);
                    if (attributes.Length > 0)
                    {
                        if (!StepHandlers.ContainsKey(type.Name))
                        {
                            StepHandlers.Add(type.Name, new DiscoveryItem
                                                              {
                                                                  Name = type.Name,
                                                                  DisplayName = attributes[0].DisplayName,
                                                                  Description = attributes[0].Description,
                                                                  Type = type
                                                              });
                        }
                    }
                }
            }
        }
    }
}
