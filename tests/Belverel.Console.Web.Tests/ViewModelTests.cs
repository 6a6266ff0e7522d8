using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ViewModels;
using System;
using Xunit;

namespace Belverel.Console.Web.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void ProjectFilterLinkTogglesItsValue()
        {
            var selected = new ProjectsPageFilterItemViewModel { Name = "Failed", Value = "Failed", IsSelected = true };
            var other = new ProjectsPageFilterItemViewModel { Name = "Running", Value = "Running" };

            // A selected value is taken out of the filter, an unselected one added; the layout is kept.
            Assert.Equal("/projects?group=&filter=Running&layout=Card", selected.Url("Card", "Failed|Running"));
            Assert.Equal("/projects?group=&filter=Failed%7CRunning&layout=List", other.Url("List", "Failed"));
            Assert.Equal("/projects?group=&filter=Running&layout=List", other.Url("List", null));
        }

        [Fact]
        public void DashboardProjectKeepsTheLatestRunStatistics()
        {
            var item = new DashboardPageProjectViewModel();

            item.AddStat(new ProjectStatisticsItem { ID = 7, RowsAffected = 70, Duration = TimeSpan.FromSeconds(7) });
            item.AddStat(new ProjectStatisticsItem { ID = 3, RowsAffected = 30, Duration = TimeSpan.FromSeconds(3) });

            Assert.Equal(70, item.RowsAffected);
            Assert.Equal(TimeSpan.FromSeconds(7), item.LastTime);
        }

        [Fact]
        public void StepVersionShowsTheTimesOfItsStepAndHistory()
        {
            var zone = new TimeZoneManager(TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2"));
            var utc = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var step = new StepViewModel(zone, new ProjectStep { LastRun = utc, LastSuccessfulRun = utc });
            var history = new StepHistoryItemViewModel(zone, new ProjectStepHistory { Created = utc, Updated = utc });

            var model = new StepVersionViewModel(zone, history, new ProjectViewModel(zone, new Project()), step);

            // The version shows the same local times (12:00) as the step and the history entry.
            Assert.Equal(step.LastRun, model.Step.LastRun);
            Assert.Equal(step.LastSuccessfulRun, model.Step.LastSuccessfulRun);
            Assert.Equal(history.Created, model.Step.Created);
            Assert.Equal(history.Updated, model.Step.Updated);
        }
    }
}
