/*
 * Carries the form for adding a store table: the table name, the data type choices, a content
 * field and the column definitions. Each column has a data type, nullability, uniqueness, an
 * optional length and a length error message.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StoreTableAddViewModel
    {
        [Required]
        [RegularExpression(@"[a-zA-Z0-9_]+")]
        public string Name { get; set; }

        public IEnumerable<SelectListItem> DataTypes { get; set; }

        [MaxLength(2000)]
        [AllowHtml]
        public string Content1 { get; set; }

        public List<StoreTableColumnViewModel> Columns { get; set; }

        public class StoreTableColumnViewModel
        {
            public string Name { get; set; }
            public string DataType { get; set; }
            public bool AllowNull { get; set; }
            public bool Unique { get; set; }
            public int? Length { get; set; }
            public string LengthError { get; set; }
        }
    }
}
