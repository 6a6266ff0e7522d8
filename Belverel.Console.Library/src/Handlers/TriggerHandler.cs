/*
 * Base for trigger handlers. Init stores the shared services, rejecting any null, and seeds Tokens
 * with the default trigger tokens. The public Pulse records the trigger before handing the
 * previous and current trigger times to the subclass's Pulse, so Init has to run before Pulse for
 * subclasses that use the services.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library.Handlers
{
    public abstract class TriggerHandler
    {
        protected ICollection<Token> Tokens { get; } = new List<Token>();

        /// <summary>
        /// This is a UTF8Encoding built with the parameterless constructor, which emits no
        /// byte-order mark.
        /// </summary>
        protected System.Text.Encoding Encoding { get; } = new UTF8Encoding();

        protected IDataService DataService { get; private set; }
        protected ILogService LogService { get; private set; }
        protected ISettings Settings { get; private set; }
        protected IConnectionLibraryService ConnectionLibrary { get; private set; }
        protected ISecurityService SecurityService { get; private set; }
        protected ISecurityService SecurityServiceForDataSync { get; private set; }
        protected Trigger Trigger { get; private set; }

        public void Init(
            ISettings settings
            , IDataService dataService
            , ILogService logService
            , IConnectionLibraryService connectionLibraryService
            , ISecurityService securityService
            , ISecurityService securityServiceForDataSync)
        {
            DataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            LogService = logService ?? throw new ArgumentNullException(nameof(logService));
            ConnectionLibrary = connectionLibraryService ?? throw new ArgumentNullException(nameof(connectionLibraryService));
            SecurityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            SecurityServiceForDataSync = securityServiceForDataSync ?? throw new ArgumentNullException(nameof(securityServiceForDataSync));

            // Tokens is never cleared, so calling Init again appends the default trigger tokens a
            // second time.
            foreach (var item in Tokeniser.GetDefaultTriggerTokenList())
            {
                Tokens.Add(item);
            }
        }

        public virtual long Pulse(Trigger trigger, DateTime pTrigger, DateTime cTrigger)
        {
            // Trigger is stored before the abstract Pulse runs so the subclass can read it. A null
            // trigger throws before any subclass code runs.
            Trigger = trigger ?? throw new ArgumentNullException(nameof(trigger));

            return Pulse(pTrigger, cTrigger);
        }

        protected abstract long Pulse(DateTime pTrigger, DateTime cTrigger);
    }
}
