/*
 * Exposes a project group entity for editing. Each property reads and writes the wrapped entity
 * directly. Data annotations require a name of up to 255 characters and limit the description to
 * 1000.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectGroupViewModel
    {
        private readonly ProjectGroup _ProjectGroup;

        public int ID
        {
            get { return _ProjectGroup.ID; }
            set { _ProjectGroup.ID = value; }
        }

        [DisplayName("Name")]
        [Required(ErrorMessage = "A Name is required")]
        [StringLength(255)]
        public string Name
        {
            get { return _ProjectGroup.Name; }
            set { _ProjectGroup.Name = value; }
        }

        [DisplayName("Description")]
        [StringLength(1000)]
        public string Description
        {
            get { return _ProjectGroup.Description; }
            set { _ProjectGroup.Description = value; }
        }

        /// <summary>
        /// Creates a new entity so the properties have somewhere to store values when the view
        /// model starts empty, as when MVC model binding fills it.
        /// </summary>
        public ProjectGroupViewModel()
        {
            _ProjectGroup = new ProjectGroup();
        }

        /// <summary>
        /// Wraps the given entity, so every property needs it to be non-null.
        /// </summary>
        public ProjectGroupViewModel(ProjectGroup model)
        {
            _ProjectGroup = model;
        }

        public ProjectGroupViewModel(ProjectGroup model, string title)
        {
            _ProjectGroup = model;
        }
    }
}
