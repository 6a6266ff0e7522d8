/*
 * Builds a SyndicationFeed of project run results. GetFeed creates the feed with its title, link
 * and author, then either walks every project, when projectID is 0, or loads one project and names
 * the feed after it. For each project, GetFeedItems turns the log instances that have both a start
 * and an end time into items, taking their text from GetTitle and GetMessage. It adds them to one
 * list shared across projects, which GetFeed sets on the feed at the end, and moves the feed's
 * LastUpdatedTime forward when a run started later.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library
{
    public static class FeedService
    {
        public static SyndicationFeed GetFeed(TimeZoneManager timeZoneManager, IDataService dataService, int projectID, string baseUrl, string supportEmail, string supportName)
        {
            var feed = new SyndicationFeed("Projects - Status Feed", "", new Uri(string.Format("{0}/Projects", baseUrl)), "Ouvvi::Status", timeZoneManager.ToLocal(DateTime.UtcNow))
            {
                Authors = { new SyndicationPerson(supportEmail, supportName, null) },
                Categories = { new SyndicationCategory("Status") },
                Description = new TextSyndicationContent("This feed returns the Status of all the projects.")
            };

            var items = new List<SyndicationItem>();

            // Any other value must name a project that ProjectGet returns, because its Name is
            // read straight away.
            if (projectID == 0)
            {
                foreach (Project pvm in dataService.ProjectGetList())
                {
                    GetFeedItems(dataService, baseUrl, supportEmail, supportName, feed, items, pvm);
                }
            }
            else
            { 
                var pvm = dataService.ProjectGet(projectID);
                feed.Title = new TextSyndicationContent(string.Format("{0} - Status Feed", pvm.Name));
                GetFeedItems(dataService, baseUrl, supportEmail, supportName, feed, items, pvm);
            }

            feed.Items = items;

            return feed;
        }

        private static void GetFeedItems(IDataService dataService, string baseUrl, string supportEmail, string supportName, SyndicationFeed feed, List<SyndicationItem> items, Project pvm)
        {
            var logInstances = dataService.InstanceGetLogByProject(pvm.ID, 0, 30);

            foreach (LogInstance livm in logInstances)
            {
                // Instances missing either time produce no item; GetMessage relies on this filter
                // when it reads both .Value properties.
                if (livm.StartTime.HasValue && livm.EndTime.HasValue)
                {
                    var item = new SyndicationItem(GetTitle(pvm, livm), GetMessage(pvm, livm), new Uri(string.Format("{0}/Log/Instance/Open/{1}/{2}/31", baseUrl, livm.ProjectID, livm.ID)), livm.ID.ToString(), livm.StartTime.Value.ToUniversalTime());
                    item.PublishDate = livm.StartTime.Value.ToUniversalTime();
                    // Each item carries its project as a SourceFeed whose link points at the
                    // project page.
                    item.SourceFeed = new SyndicationFeed(pvm.Name, pvm.Content1, new Uri(string.Format("{0}/Project/Open/{1}", baseUrl, livm.ProjectID)));
                    // Any result other than Failure is labelled Success.
                    item.Categories.Add(new SyndicationCategory(livm.Result == LogInstanceResult.Failure ? "Failure" : "Success"));

                    if (!string.IsNullOrEmpty(supportEmail) && !string.IsNullOrEmpty(supportName))
                    {
                        item.Authors.Add(new SyndicationPerson(supportEmail, supportName, null));
                    }

                    items.Add(item);

                    // The feed starts with LastUpdatedTime at its creation moment, so the value
                    // only changes when an instance's start, converted to UTC, is later than the
                    // current value.
                    if (feed.LastUpdatedTime < livm.StartTime.Value.ToUniversalTime())
                    {
                        feed.LastUpdatedTime = livm.StartTime.Value.ToUniversalTime();
                    }
                }
            }
        }

        /// <summary>
        /// The branch depends on the project's LastRun, not on the instance, so an instance whose
        /// project has no LastRun still gets the "not been run yet" text. The times are formatted
        /// as stored, without the UTC conversion used for the item dates.
        /// </summary>
        private static string GetMessage(Project pvm, LogInstance livm)
        {
            if (pvm.LastRun.HasValue)
            {
                if (livm.Result == LogInstanceResult.Failure)
                {
                    return string.Format("The Project '{0}' was last run at '{1}' and completed at '{2}' least one step failed to complete.", pvm.Name, livm.StartTime.Value, livm.EndTime.Value);
                }

                return string.Format("The Project '{0}' was last run at '{1}' and completed at '{2}' all steps completed successfully.", pvm.Name, livm.StartTime.Value, livm.EndTime.Value);
            }

            return string.Format("The Project '{0}' has not been run yet.", pvm.Name);
        }

        /// <summary>
        /// Follows the same branches as GetMessage: a project named "Sales" gives "Sales (Failure)"
        /// or "Sales (Success)" when LastRun is set, and plain "Sales" otherwise.
        /// </summary>
        private static string GetTitle(Project pvm, LogInstance livm)
        {
            if (pvm.LastRun.HasValue)
            {
                if (livm.Result == LogInstanceResult.Failure)
                {
                    return string.Format("{0} (Failure)", pvm.Name);
                }

                return string.Format("{0} (Success)", pvm.Name);
            }

            return pvm.Name;
        }
    }
}
