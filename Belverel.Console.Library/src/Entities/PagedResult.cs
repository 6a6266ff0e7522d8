/*
 * One page of items with the total item count and the page size, plus helpers that compute the
 * range of page links to show around the current page.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class PagedResult<T>
    {
        public ICollection<T> Items { get; set; }
        public int Total { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Rounds up: Total 95 with PageSize 10 gives 10 pages.
        /// </summary>
        public int TotalPages => (int)Math.Ceiling(((double)Total / PageSize));

        public int PagerStart(int currentPage)
        {
            return PagerStart(currentPage, 9);
        }

        public int PagerStart(int currentPage, int totalViewPages)
        {
            // Centres the range on the current page: page 12 with 9 links starts at 12 - 4 = 8,
            // and page 3 clamps to 1.
            int start = currentPage - (totalViewPages / 2);
            return start < 1 ? 1 : start;
        }

        public int PagerEnd(int currentPage)
        {
            return PagerEnd(currentPage, 9);
        }

        public int PagerEnd(int currentPage, int totalViewPages)
        {
            int end = PagerStart(currentPage, totalViewPages) + totalViewPages - 1;
            // Capped at TotalPages without moving the start back, so near the end the range
            // shrinks: start 8 with 10 pages gives 8 to 10.
            return end > TotalPages ? TotalPages : end;
        }
    }
}
