/*
 * Returns the site's root-relative URLs from one place. Fixed routes are properties or
 * parameterless methods, and routes with an ID, type name or query value are methods that insert
 * their arguments into the path or query string. Integer IDs go in as digits. Most string
 * arguments go through Uri.EscapeDataString, some after null is mapped to an empty string, while a
 * few are inserted as given and must already be URL-safe. Paths start with '/' and carry no host,
 * so an absolute link needs a base such as the one from GetBaseUrlString.
 */
using System;
using System.Configuration;

namespace Belverel.Console.Web.Library
{
    public class NavigateHelper
    {
        public static string ToHome => "/";

        /// <summary>
        /// Reads the ida:PostLogoutRedirectUri app setting on every access. When it is missing or
        /// empty, the local "/account/signout" path is used; otherwise the configured value is
        /// returned as it is.
        /// </summary>
        public static string ToLogout => string.IsNullOrEmpty(ConfigurationManager.AppSettings["ida:PostLogoutRedirectUri"]) ? "/account/signout" : ConfigurationManager.AppSettings["ida:PostLogoutRedirectUri"];

        public static string ToProjects => "/projects";

        public static string ToProjectsManage => "/projects/manage";

        /// <summary>
        /// ToProjectFeed appends a project ID to this same path.
        /// </summary>
        public static string ToProjectsFeed => "/feed/status";

        public static string ToReporting => "/reporting";

        public static string ToTriggers => "/triggers";

        public static string ToSystemServices => "/services";

        public static string ToQueue => "/services/queue";

        public static string ToQueueFailures => "/services/failures";

        public static string ToSystemSettings => "/settings/system";
        
        public static string ToUserSettings => "/settings/usersettings";

        public static string ToUserProfiles => "/settings/userprofiles";

        public static string ToGroups => "/settings/groups";

        public static string ToDashboards=> "/settings/dashboards";

        public static string ToConnectionLibrary => "/settings/connections";

        public static string ToConnectionLibraryApi => "/api/connections";

        public static string ToValueStoreApi => "/api/values";
        /// <summary>
        /// A null id becomes an empty string before escaping, because Uri.EscapeDataString throws
        /// ArgumentNullException on null; an id of "a b" becomes "id=a%20b". ToNewProject,
        /// ToProjectsFilter, ToAppLayout, ToAppExport and ToChangePassword use the same guard. The
        /// user setting, connection edit and delete, configuration value, dashboard layout, OAuth
        /// state and Azure AD methods escape without it, so they need non-null arguments.
        /// </summary>
        public static string ToConnectionLibraryDownload(string id)
        {
            // The interpolated text is then used as a format string by string.Format. This holds
            // only because the inserted values are digits or escaped text, in which braces appear
            // as %7B and %7D; an unescaped value containing '{' would make it throw
            // FormatException.
            return string.Format($"/settings/connections/download?id={Uri.EscapeDataString(id ?? string.Empty)}");
        }

        public static string ToHandlers => "/settings/handlers";

        public static string ToAssemblies => "/settings/assemblies";

        public static string ToLog => "/log";

        public static string ToNewProject()
        {
            return "/projects/add";
        }

        public static string ToNewProject(string group)
        {
            return string.Format($"/projects/add?group={Uri.EscapeDataString(group ?? string.Empty)}");
        }

        /// <summary>
        /// Every parameter is always written, empty when null, so ToProjectsFilter(null, "x", null)
        /// gives "/projects?group=&amp;filter=x&amp;layout=".
        /// </summary>
        public static string ToProjectsFilter(string group, string filter, string layout)
        {
            return string.Format($"/projects?group={Uri.EscapeDataString(group ?? string.Empty)}&filter={Uri.EscapeDataString(filter ?? string.Empty)}&layout={Uri.EscapeDataString(layout ?? string.Empty)}");
        }

        public static string ToProject(int projectID)
        {
            return string.Format($"/projects/open/{projectID}");
        }

        public static string ToProjectStartOptions(int projectID)
        {
            return string.Format($"/projects/start-config/{projectID}");
        }

        public static string ToExecutionContext(int projectID)
        {
            return string.Format($"/projects/context/{projectID}");
        }

        public static string ToProjectFeed(int id)
        {
            return string.Format($"/feed/status/{id}");
        }

        public static string ToCopyProject(int projectID)
        {
            return string.Format($"/projects/copy/{projectID}");
        }

        public static string ToDeleteProject(int projectID)
        {
            return string.Format($"/projects/delete/{projectID}");
        }

        public static string ToEditProject(int projectID)
        {
            return string.Format($"/projects/edit/{projectID}");
        }

        /// <summary>
        /// The project ID fills the path and typeName the handler query value through composite
        /// format placeholders; typeName is not escaped, so it must already be URL-safe.
        /// </summary>
        public static string ToStepAdd(int projectID, string typeName)
        {
            return string.Format("/steps/add/{0}?handler={1}", projectID, typeName);
        }

        public static string ToProjectTriggerAdd(int projectID, int triggerID)
        {
            return string.Format($"/projects/addtrigger/{projectID}?TriggerID={triggerID}");
        }

        public static string ToProjectTriggerAdd(int projectID)
        {
            return string.Format($"/projects/selecttrigger/{projectID}");
        }

        public static string ToProjectTriggerDelete(int projectID, int triggerID)
        {
            return string.Format($"/projects/deletetrigger/{projectID}?TriggerID={triggerID}");
        }

        /// <summary>
        /// With only a project ID this goes to /steps/select, while the overload with a type name
        /// goes to /steps/add; ToStepAdd() and ToStepAdd(typeName) give /steps/add paths without a
        /// project.
        /// </summary>
        public static string ToStepAdd(int projectID)
        {
            return string.Format($"/steps/select/{projectID}");
        }

        public static string ToProjectStep(int stepID)
        {
            return string.Format($"/steps/open/{stepID}");
        }

        /// <summary>
        /// Points under /datasync/save rather than under /steps.
        /// </summary>
        public static string ToProjectStepApi(int stepID)
        {
            return string.Format($"/datasync/save/{stepID}");
        }

        /// <summary>
        /// Log instance, export, stack trace, change set and reporting instance routes take long
        /// IDs, while project, step and trigger routes take int.
        /// </summary>
        public static string ToLogInstance(long instanceID)
        {
            return string.Format($"/log/instance/{instanceID}");
        }

        public static string ToExportLog()
        {
            return "/log/export";
        }

        public static string ToExportInstanceLog(long instanceID)
        {
            return string.Format($"/log/export/{instanceID}");
        }

        public static string ToLogStackTrace(long id)
        {
            return string.Format($"/log/stacktrace/{id}");
        }

        /// <summary>
        /// Adding uses the edit path with no ID, and editing appends the ID. Users, user settings,
        /// connections, project groups and dashboards follow the same pattern.
        /// </summary>
        public static string AddAssembly()
        {
            return "/settings/assemblies/edit";
        }

        public static string EditAssembly(int id)
        {
            return string.Format($"/settings/assemblies/edit/{id}");
        }

        public static string AddUser()
        {
            return "/settings/userprofiles/edit";
        }

        public static string EditUser(int id)
        {
            return string.Format($"/settings/userprofiles/edit/{id}");
        }

        public static string DeleteUser(int id)
        {
            return string.Format($"/settings/userprofiles/delete/{id}");
        }

        public static string ToDocumentation()
        {
            return "/documentation";
        }

        public static string ToDocumentation(int id)
        {
            return string.Format($"/documentation/project/{id}");
        }

        public static string ToApi(int id)
        {
            return string.Format($"/projects/api/{id}");
        }

        public static string ToEditHome()
        {
            return "/home/edit";
        }

        public static string AddUserSetting()
        {
            return "/settings/usersettings/edit";
        }

        public static string EditUserSetting(string id)
        {
            // The setting id is escaped, so "a/b" becomes "a%2Fb" and stays one path segment; it
            // must not be null.
            return string.Format($"/settings/usersettings/edit/{Uri.EscapeDataString(id)}");
        }

        public static string DeleteUserSetting(string id)
        {
            return string.Format($"/settings/usersettings/delete/{Uri.EscapeDataString(id)}");
        }

        public static string AddConnection()
        {
            return "/settings/connections/edit";
        }

        public static string AddConnection(string id)
        {
            // The id becomes the dataType query value without escaping, while EditConnection and
            // DeleteConnection escape their id and need it to be non-null.
            return string.Format("/settings/connections/edit?dataType={0}", id);
        }

        public static string EditConnection(string id)
        {
            return string.Format($"/settings/connections/edit/?id={Uri.EscapeDataString(id)}");
        }

        public static string DeleteConnection(string id)
        {
            return string.Format($"/settings/connections/delete/?id={Uri.EscapeDataString(id)}");
        }

        public static string ToTrigger(int id)
        {
            return string.Format($"/triggers/open/{id}");
        }

        public static string ToTriggerAdd()
        {
            return "/triggers/add";
        }

        public static string ToTriggerReset()
        {
            return "/triggers/reset";
        }

        /// <summary>
        /// typeName is inserted as given, so spaces or '?' in it would change the URL, and callers
        /// must pass a URL-safe name. ToStepAdd(string) works the same way.
        /// </summary>
        public static string ToTriggerAdd(string typeName)
        {
            return string.Format("/triggers/add/{0}", typeName);
        }

        public static string ToTriggerDelete(int id)
        {
            return string.Format($"/triggers/delete/{id}");
        }

        public static string ToTriggerConfigurationXml(int id)
        {
            return string.Format($"/triggers/config/{id}");
        }
        
        public static string ToTriggerEdit(int id)
        {
            return string.Format($"/triggers/edit/{id}");
        }

        public static string ToTriggerCopy(int id)
        {
            return string.Format($"/triggers/copy/{id}");
        }

        public static string ToDownloadConfiguration(int id, object version)
        {
            return version != null ? $"/datasync/open/{id}?version={version}" : $"/datasync/open/{id}";
        }

        public static string ToDownloadDocument(int id, object version)
        {
            return version != null ? $"/steps/downloaddocument/{id}?version={version}" : $"/steps/downloaddocument/{id}";
        }

        /// <summary>
        /// The property name is escaped and must not be null.
        /// </summary>
        public static string ToConfigurationValue(int id, string name)
        {
            return string.Format($"/steps/property/{id}?name={Uri.EscapeDataString(name)}");
        }

        public static string ToStep(int id)
        {
            return string.Format($"/steps/open/{id}");
        }

        public static string ToStepAdd()
        {
            return "/steps/add";
        }

        public static string ToStepAdd(string typeName)
        {
            return string.Format("/steps/add/{0}", typeName);
        }

        public static string ToStepDelete(int id)
        {
            return string.Format($"/steps/delete/{id}");
        }

        public static string ToStepEdit(int id)
        {
            return string.Format($"/steps/edit/{id}");
        }

        public static string ToStepCopy(int id)
        {
            return string.Format($"/steps/copy/{id}");
        }

        public static string ToStepHistory(int id)
        {
            return string.Format($"/steps/history/{id}");
        }

        public static string ToStepConfigurationXml(int id)
        {
            return string.Format($"/steps/config/{id}");
        }

        public static string ToStepVersion(int stepID, int versionid)
        {
            return string.Format($"/steps/version/{stepID}?version={versionid}");
        }

        public static string ToReportingDetails(int projectID, long instanceID)
        {
            return string.Format($"/reporting/details/{projectID}?instance={instanceID}");
        }

        public static string ToReportingStats(int id)
        {
            return string.Format($"/reporting/stats/{id}");
        }
        
        public static string ToPieChart()
        {
            return "/reporting/piechart";
        }

        /// <summary>
        /// The instance ID goes in the path and the step in the query, so ToChangeSetAdded(42, 7,
        /// 3) gives "/changesets/added/42?step=3". The updated, deleted and unavailable variants
        /// differ only in the path segment.
        /// </summary>
        public static string ToChangeSetAdded(long instanceID, int projectID, int stepID)
        {
            return string.Format($"/changesets/added/{instanceID}?step={stepID}");
        }

        public static string ToChangeSetUpdated(long instanceID, int projectID, int stepID)
        {
            return string.Format($"/changesets/updated/{instanceID}?step={stepID}");
        }

        public static string ToChangeSetDeleted(long instanceID, int projectID, int stepID)
        {
            return string.Format($"/changesets/deleted/{instanceID}?step={stepID}");
        }

        public static string ToChangeSetUnavailable(long instanceID, int projectID, int stepID)
        {
            return string.Format($"/changesets/unavailable/{instanceID}?step={stepID}");
        }

        public static string ToChangeSetDownloadXML(int id)
        {
            return string.Format($"/changesets/downloadxml/{id}");
        }
        
        /// <summary>
        /// The query is appended after '?' exactly as given, so it must already be an encoded query
        /// string.
        /// </summary>
        public static string ToOAuthComplete(string query)
        {
            return string.Format("/authentication/oauthcomplete?{0}", query);
        }
        
        public static string ToPermissionDenied => "/permissiondenied";
        
        public static string ToAuthenticationError => "/home/authenticationerror";
        
        public static string ToOAuthAuthentication => "/authentication/oauth";

        public static string ToSchemaError => "/home/schemaerror";

        public static string ToSetup => "/setup";

        public static string ToConnectionOAuthComplete(string state, string query)
        {
            // The state is escaped and becomes the id value, while query is appended raw after
            // '&'; state must not be null.
            return string.Format("/settings/connections/edit?id={0}&{1}", Uri.EscapeDataString(state), query);
        }

        public static string ToLicenses => "/settings/license";

        // Usage Report
        public static string ToUsageReport => "/settings/system/usagereport";

        // Service Features
        public static string ToServiceAdd()
        {
            return "/services/add";
        }

        public static string ToServiceEdit(int id)
        {
            return string.Format($"/services/edit/{id}");
        }

        public static string ToLogNotFound(long id)
        {
            return string.Format($"/log/notfound/{id}");
        }
        
        public static string AddProjectGroup()
        {
            return "/settings/groups/edit";
        }

        public static string EditProjectGroup(int id)
        {
            return string.Format($"/settings/groups/edit/{id}");
        }

        public static string DeleteProjectGroup(int id)
        {
            return string.Format($"/settings/groups/delete/{id}");
        }

        /// <summary>
        /// This overload inserts id unescaped through a format placeholder, and the int overloads
        /// write digits. The layout and order-by overloads escape their values and need them to be
        /// non-null.
        /// </summary>
        public static string ToDashboard(string id)
        {
            return string.Format("/dashboard/open/{0}", id);
        }

        public static string ToDashboard(int id)
        {
            return string.Format($"/dashboard/open/{id}");
        }

        public static string ToDashboard(int id, string layout)
        {
            return string.Format($"/dashboard/open/{id}?layout={Uri.EscapeDataString(layout)}");
        }

        public static string ToDashboard(int id, string layout, string orderBy)
        {
            return string.Format($"/dashboard/open/{id}?layout={Uri.EscapeDataString(layout)}&orderby={Uri.EscapeDataString(orderBy)}");
        }

        public static string AddDashboard()
        {
            return "/settings/dashboards/edit";
        }

        public static string EditDashboard(int id)
        {
            return string.Format($"/settings/dashboards/edit/{id}");
        }

        public static string DeleteDashboard(int id)
        {
            return string.Format($"/settings/dashboards/delete/{id}");
        }
        public static string ToSchemaUpgrade()
        {
            return "/setup/upgrade";
        }

        public static string ToEncryptionKey()
        {
            return "/settings/encryptionkey";
        }

        public static string ToEncryptionKeyInstalled()
        {
            return "/settings/encryptionkey/installed";
        }

        /// <summary>
        /// group is concatenated without escaping; null yields "/solutions/export?group=".
        /// </summary>
        public static string ToExportSolution(string group)
        {
            return "/solutions/export?group=" + group;
        }

        public static string ToImportSolution => "/solutions/import";

        // Apps
        public static string ToApps => "/apps";

        public static string ToNewApp()
        {
            return "/apps/add";
        }

        public static string ToImportApp()
        {
            return "/apps/import";
        }

        public static string ToExportApp()
        {
            return "/apps/export";
        }

        public static string ToApp(int appID)
        {
            return string.Format($"/apps/open/{appID}");
        }

        public static string ToAppEdit(int appID)
        {
            return string.Format($"/apps/edit/{appID}");
        }

        public static string ToAppCopy(int appID)
        {
            return string.Format($"/apps/copy/{appID}");
        }

        public static string ToAppDelete(int appID)
        {
            return string.Format($"/apps/delete/{appID}");
        }

        public static string ToAppTruncate(int appID)
        {
            return string.Format($"/apps/truncate/{appID}");
        }
        
        public static string ToAppLayout(string layout)
        {
            return string.Format($"/apps?layout={Uri.EscapeDataString(layout ?? string.Empty)}");
        }

        /// <summary>
        /// type fills a path segment unescaped, while name is escaped with null treated as empty,
        /// and limit is fixed at 1000. ToAppExport("json", "My App") gives
        /// "/apps/json/My%20App?limit=1000".
        /// </summary>
        public static string ToAppExport(string type, string name)
        {
            return $"/apps/{type}/{Uri.EscapeDataString(name ?? string.Empty)}?limit=1000";
        }

        /// <summary>
        /// parameters is added raw after '&amp;', so it must already be encoded name=value pairs.
        /// </summary>
        public static string ToAppExport(string type, string name, string parameters)
        {
            return $"/apps/{type}/{Uri.EscapeDataString(name ?? string.Empty)}?limit=1000&{parameters}";
        }

        public static string ToAppApi(int appID)
        {
            return string.Format($"/apps/api/{appID}");
        }

        // Reset Queue
        public static string ToResetQueue()
        {
            return "/services/reset";
        }
        public static string ToIpFilter => "/settings/ipfilter";

        public static string ToAzureADSetup()
        {
            return "/settings/azuread";
        }

        public static string ToAzureADComplete(string code)
        {
            // code is escaped and must not be null.
            return "/settings/azuread/complete?code=" + Uri.EscapeDataString(code);
        }

        // User Management

        public static string ToChangePassword(string returnURL)
        {
            // returnURL is escaped as a whole, so "/projects?x=1" becomes "%2Fprojects%3Fx%3D1",
            // and null gives an empty returnURL value.
            return "/account/changepassword?returnURL=" + Uri.EscapeDataString(returnURL ?? string.Empty);
        }

        public static string EditIPFilter()
        {
            return "/settings/ipfilter/edit";
        }
    }
}
