/*
 * Wraps a Project entity for MVC views and form binding. The entity-backed properties read and
 * write straight through to one wrapped Project, so ToProject hands back the same instance with
 * all bound edits already in it. Date properties pass through the TimeZoneManager: ToLocal on read
 * and ToUtc on write. Read-only helpers build display labels, a run-status resource text and CSS
 * class names from the same fields. The three-argument constructor also works out the
 * ExecutionContext text shown for the account the project runs under.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ModelBinders;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// Project ViewModel
    /// </summary>
    [ModelBinder(typeof(TimezoneModelBinder<ProjectViewModel>))]
    public class ProjectViewModel
    {
        /// <summary>
        /// Used by every date getter (ToLocal) and setter (ToUtc), and by GetDisplayDateString for
        /// the current day.
        /// </summary>
        private readonly TimeZoneManager _TimeZoneManager;
        /// <summary>
        /// Backing store for every entity property; because setters write here directly, binding
        /// edits the entity itself rather than a copy held by the view model.
        /// </summary>
        private readonly Project _Project;

        #region Properties
        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            get { return _Project.ID; }
            set { _Project.ID = value; }
        }

        /// <summary>
        /// Index
        /// </summary>
        public int Index
        {
            get { return _Project.Index; }
            set { _Project.Index = value; }
        }

        /// <summary>
        /// Group
        /// </summary>
        [DisplayName("Group Name")]
        [StringLength(255)]
        public string Group
        {
            get { return _Project.Group; }
            set { _Project.Group = value; }
        }

        /// <summary>
        /// Name
        /// </summary>
        [DisplayName("Project Name")]
        [Required(ErrorMessage = "A Project Name is required")]
        [StringLength(255)]
        public string Name
        {
            get { return _Project.Name; }
            set { _Project.Name = value; }
        }

        /// <summary>
        /// Credentials
        /// </summary>
        public string Credentials
        {
            get { return _Project.Credentials; }
            set { _Project.Credentials = value; }
        }

        /// <summary>
        /// Status
        /// </summary>
        public ProjectStatus Status
        {
            get { return _Project.Status; }
            set { _Project.Status = value; }
        }

        /// <summary>
        /// Start Mode
        /// </summary>
        [DisplayName("Project Start Mode")]
        public ProjectStartMode StartMode
        {
            get { return _Project.StartMode; }
            set { _Project.StartMode = value; }
        }

        /// <summary>
        /// Content1
        /// </summary>
        [StringLength(2000)]
        [System.Web.Mvc.AllowHtml]
        public string Content1
        {
            get { return _Project.Content1; }
            set { _Project.Content1 = value; }
        }

        /// <summary>
        /// Content2
        /// </summary>
        public string Content2
        {
            get { return _Project.Content2; }
            set { _Project.Content2 = value; }
        }

        /// <summary>
        /// Created
        /// </summary>
        public DateTime? Created
        {
            // The same conversion pair is used for Updated, LastSuccessfulRun and LastRun, so
            // views and forms see one consistent time form while the entity keeps the ToUtc form.
            get { return _TimeZoneManager.ToLocal(_Project.Created); }
            set { _Project.Created = _TimeZoneManager.ToUtc(value); }
        }

        /// <summary>
        /// Updated
        /// </summary>
        public DateTime? Updated
        {
            get { return _TimeZoneManager.ToLocal(_Project.Updated); }
            set { _Project.Updated = _TimeZoneManager.ToUtc(value); }
        }

        /// <summary>
        /// Created By
        /// </summary>
        public string CreatedBy
        {
            get { return _Project.CreatedBy; }
            set { _Project.CreatedBy = value; }
        }

        /// <summary>
        /// Updated By
        /// </summary>
        public string UpdatedBy
        {
            get { return _Project.UpdatedBy; }
            set { _Project.UpdatedBy = value; }
        }

        /// <summary>
        /// Last Instance ID
        /// </summary>
        public long? LastInstanceID
        {
            get { return _Project.LastInstanceID; }
            set { _Project.LastInstanceID = value; }
        }

        /// <summary>
        /// Last Successful Run
        /// </summary>
        public DateTime? LastSuccessfulRun
        {
            get { return _TimeZoneManager.ToLocal(_Project.LastSuccessfulRun); }
            set { _Project.LastSuccessfulRun = _TimeZoneManager.ToUtc(value); }
        }

        /// <summary>
        /// Last Run
        /// </summary>
        public DateTime? LastRun
        {
            get { return _TimeZoneManager.ToLocal(_Project.LastRun); }
            set { _Project.LastRun = _TimeZoneManager.ToUtc(value); }
        }

        /// <summary>
        /// Enabled
        /// </summary>
        public bool Enabled
        {
            get { return _Project.Enabled; }
            set { _Project.Enabled = value; }
        }

        /// <summary>
        /// Dashboard
        /// </summary>
        public string Dashboard
        {
            // Exposes the nullable int as text for form binding; for example "12" stores 12, while
            // "abc", an empty string or null all fail TryParse and clear the dashboard to null.
            get { return _Project.Dashboard.HasValue ? _Project.Dashboard.ToString() : null; }
            set 
            {
                int dash;
                if (int.TryParse(value, out dash))
                {
                    _Project.Dashboard = dash;
                }
                else
                {
                    _Project.Dashboard = null;
                }
            }
        }

        /// <summary>
        /// Dashboard ID
        /// </summary>
        public int? DashboardID
        {
            // Raw numeric form of Dashboard with no string round trip; it has no setter, so
            // binding can only change it through Dashboard.
            get { return _Project.Dashboard; }
        }

        // Less Common
        public string CreatedLabelTitle
        {
            // Hover text joining the author and the full local timestamp in the current culture's
            // default format; null when Created is empty so the view can omit it.
            get { return !Created.HasValue ? null : string.Format("{0} on {1}", CreatedBy, Created); }
        }

        public string CreatedLabel
        {
            // Shows only the date part of the local time, using the current culture's short date
            // pattern.
            get { return !Created.HasValue ? null : Created.Value.ToShortDateString(); }
        }

        public string UpdatedLabelTitle
        {
            // Same pattern as the Created labels, built from the last update's author and local
            // time.
            get { return !Updated.HasValue ? null : string.Format("{0} on {1}", UpdatedBy, Updated); }
        }

        public string UpdatedLabel
        {
            get { return !Updated.HasValue ? null : Updated.Value.ToShortDateString(); }
        }

        /// <summary>
        /// Execution Context
        /// </summary>
        public string ExecutionContext { get; set; }

        #endregion

        /// <summary>
        /// ProjectViewModel
        /// </summary>
        public ProjectViewModel()
        {
            _Project = new Project { StartMode = ProjectStartMode.Manual };
        }

        /// <summary>
        /// Checks run in a fixed order, so earlier conditions hide later ones; reordering them
        /// changes what users see.
        /// </summary>
        public string RunStatusText
        {
            get 
            {
                // Disabled wins over every run state, even a project whose Status is Running.
                if (!Enabled)
                {
                    return Resources.GetResource("Disabled");
                }

                // A project with no LastRun reports NeverRun whatever its Status holds.
                if (LastRun == null)
                {
                    return Resources.GetResource("NeverRun");
                }

                if (Status == ProjectStatus.UserAbort)
                {
                    return Resources.GetResource("UserAborted");
                }

                if (Status == ProjectStatus.Running)
                {
                    return Resources.GetResource("Running");    
                }

                if (Status == ProjectStatus.Success)
                {
                    return Resources.GetResource("Idle");
                }

                // Every status not matched above, Failed included, falls through to the Failed
                // text.
                return Resources.GetResource("Failed");
            }
        }

        public string WrapperClass
        {
            get
            {
                // Only Failed gets the failed wrapper; UserAbort, Running and every other status
                // count as ok here.
                return Status == ProjectStatus.Failed ? "projectStatus failed" : "projectStatus ok";
            }
        }

        public string StatusImageClass
        {
            get
            {
                if (Status == ProjectStatus.Running)
                {
                    return "statusImage running";
                }

                // Success shows ok only when the last run is also the last successful run. For
                // example, Success with LastSuccessfulRun earlier than LastRun skips this branch
                // and, since LastRun is set, ends as error.
                if (Status == ProjectStatus.Success && LastRun != null && LastSuccessfulRun != null)
                {
                    if (LastRun.Value == LastSuccessfulRun.Value)
                    {
                        return "statusImage ok";
                    }
                }

                // Reached only when not Running and not a matching success, so a non-running
                // project that has never run shows as new.
                if (LastRun == null)
                {
                    return "statusImage new";
                }

                // With LastRun set and no earlier match, an aborted run gets its own image and
                // everything else shows as error.
                return Status == ProjectStatus.UserAbort ? "statusImage abort" : "statusImage error";
            }
        }

        /// <summary>
        /// ProjectViewModel
        /// </summary>
        public ProjectViewModel(TimeZoneManager timeZoneManager)
        {
            // Starts with an empty Project in manual start mode for binding to fill in.
            _TimeZoneManager = timeZoneManager;
            _Project = new Project {StartMode = ProjectStartMode.Manual};
        }

        /// <summary>
        /// ProjectViewModel
        /// </summary>
        /// <param name="timeZoneManager"></param>
        /// <param name="project"></param>
        /// <param name="executionContext"></param>
        public ProjectViewModel(TimeZoneManager timeZoneManager, Project project) : this(timeZoneManager, project, null)
        {
        }

        /// <summary>
        /// The project must not be null, since its Credentials are read directly below.
        /// </summary>
        public ProjectViewModel(TimeZoneManager timeZoneManager, Project project, string executionContext)
        {
            _TimeZoneManager = timeZoneManager;
            _Project = project;

            // Stored credentials take precedence, so the executionContext argument is ignored
            // whenever the project has credentials.
            if (!string.IsNullOrEmpty(project.Credentials))
            {
                var pc = ProjectCredentialHelper.GetCredentials(project.Credentials);

                // Domain "OPS" with user "runner" gives "OPS\runner"; an empty domain gives just
                // "runner".
                ExecutionContext = !string.IsNullOrEmpty(pc.Domain) ? string.Format("{0}\\{1}", pc.Domain, pc.UserName) : pc.UserName;
            }
            else
            {
                // With no credentials, the caller's context is used, or the service-account label
                // when that is null or empty.
                ExecutionContext = string.IsNullOrEmpty(executionContext) ? "[SERVICE ACCOUNT]" : executionContext;
            }
        }

        /// <summary>
        /// To Project Entity
        /// </summary>
        /// <returns></returns>
        public Project ToProject()
        {
            // Returns the wrapped instance itself, so it reflects every setter call made on this
            // view model.
            return _Project;
        }

        /// <summary>
        /// New Project
        /// </summary>
        /// <param name="timeZoneManager"></param>
        /// <returns></returns>
        public static ProjectViewModel NewProject(TimeZoneManager timeZoneManager)
        {
            // Unlike the constructors, seeds Enabled = true, so a newly created project starts
            // enabled and in manual start mode.
            return new ProjectViewModel(timeZoneManager, new Project { StartMode = ProjectStartMode.Manual, Enabled = true }, null);
        }

        /// <summary>
        /// Get Date String
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetDisplayDateString(DateTime value)
        {
            // Passes the manager's Today as the reference day, so the display text is judged
            // against the viewer's current date.
            return DateTimeHelper.GetDisplayDateString(_TimeZoneManager.Today, value);
        }
    }
}
