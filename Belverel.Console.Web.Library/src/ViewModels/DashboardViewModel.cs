using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A dashboard's name, description and default layout.
    /// </summary>
    public class DashboardViewModel
    {
        readonly Dashboard _Dashboard;

        public int ID
        {
            get => _Dashboard.ID;
            set => _Dashboard.ID = value;
        }

        [DisplayName("Name:")]
        [Required(ErrorMessage = "A Name is required")]
        [StringLength(255)]
        public string Name
        {
            get => _Dashboard.Name;
            set => _Dashboard.Name = value;
        }

        [DisplayName("Description:")]
        public string Description
        {
            get => _Dashboard.Description;
            set => _Dashboard.Description = value;
        }

        [DisplayName("Default View:")]
        public DashboardView DefaultView
        {
            get => _Dashboard.DefaultView;
            set => _Dashboard.DefaultView = value;
        }

        public DashboardViewModel()
        {
            _Dashboard = new Dashboard();
        }

        public DashboardViewModel(Dashboard dashboard)
        {
            _Dashboard = dashboard;
        }
    }
}
