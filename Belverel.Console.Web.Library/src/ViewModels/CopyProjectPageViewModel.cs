using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The copy project form: the project copied and the new project's name.
    /// </summary>
    public class CopyProjectPageViewModel
    {
        public int CopyFromProjectID { get; set; }

        [Required(ErrorMessage = "A Project Name is required")]
        [DisplayName("Name")]
        [StringLength(255)]
        public string Name { get; set; }
    }
}
