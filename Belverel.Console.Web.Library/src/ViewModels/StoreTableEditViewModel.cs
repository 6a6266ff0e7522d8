/*
 * Carries form data for editing a store table definition and its columns.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;


namespace Belverel.Console.Web.Library.ViewModels
{


    public class StoreTableEditViewModel
    {
        public IEnumerable<SelectListItem> DataTypes { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// RegularExpressionAttribute must match the whole value, so Name may hold only letters,
        /// digits and underscores.
        /// </summary>
        [Required]
        [RegularExpression(@"[a-zA-Z0-9_]+")]
        public string Name { get; set; }

        /// <summary>
        /// AllowHtml lets markup in this field pass MVC request validation; its length is capped at
        /// 2000.
        /// </summary>
        [MaxLength(2000)]
        [AllowHtmlAttribute()]
        public string Content1 { get; set; }

        public List<StoreTableColumnViewModel> Columns { get; set; }


        public class StoreTableColumnViewModel
        {
            public int ID { get; set; }

            public int Index { get; set; }

            public string Name { get; set; }

            public string DataType { get; set; }

            public bool AllowNull { get; set; }

            public bool Unique { get; set; }

            public int? Length { get; set; }
        }
    }
}
