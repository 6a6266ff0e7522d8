/*
 * Repeats the nested steps page by page, publishing paging values in the shared parameters before
 * each run and deciding from the fetched result whether another page follows. One of three checks
 * drives continuation: a while-path value, a next token read from NextPath, or, without NextPath,
 * whether the page returned any items. The loop also ends when a stop is requested, and the
 * continuation is called once after the last page.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Belverel.DataSync.Providers.Json.Actions
{
    internal class ActionPagingRequest : ActionBase
    {
        public int CurrentPage { get; set; }

        public int TotalPages { get; set; }

        public int Start { get; set; } = 1;

        public string Next { get; set; }

        public string NextPath { get; set; }

        public string ElementPath { get; set; }

        public string PageSize { get; set; }

        public string WhilePath { get; set; }

        public string WhilePathValue { get; set; }

        public ActionPagingRequest(string xml) : base(xml)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "PagingRequest")
                {
                    ElementPath = reader.GetAnyAttribute("path");
                    NextPath = reader.GetAnyAttribute("next-path");
                    Next = reader.GetAnyAttribute("next");
                    PageSize = reader.GetAnyAttribute("page-size","pagesize");
                    WhilePath = reader.GetAnyAttribute("while-path","whilepath");
                    WhilePathValue = reader.GetAnyAttribute("while-path-value","whilepath-value","whilepathvalue");

                    if (int.TryParse(reader.GetAnyAttribute("start"), out var s))
                    {
                        Start = s;
                    }

                    return true;
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            // State is reset on every call, so the action can run again; TotalPages of 1 allows a
            // single page unless a check below raises it to CurrentPage + 1.
            CurrentPage = Start;
            TotalPages = 1;
            string next_value = Next;
            int currentIndex = Start;
            int startPageIndex = 0;
            int endPageIndex = 0;
            int currentPageSize;

            // A page size that is missing or not numeric after expansion falls back to 100.
            if (!int.TryParse(Expand(PageSize, context.Parameters), out currentPageSize))
            {
                currentPageSize = 100;
            }

            do
            {
                // With page size 100, the published start and end indexes run 0 to 100, then 101
                // to 200, then 201 to 300, because the start jumps from 0 to 1 before the first
                // addition.
                endPageIndex += currentPageSize;

                context.Parameters["PagingRequest.Page"] = CurrentPage.ToString();
                context.Parameters["PagingRequest.Count"] = currentIndex.ToString();
                context.Parameters["PagingRequest.Next"] = Expand(next_value, context.Parameters);
                context.Parameters["PagingRequest.StartPageIndex"] = startPageIndex.ToString();
                context.Parameters["PagingRequest.EndPageIndex"] = endPageIndex.ToString();

                // Incremented after the Page parameter is set, so with Start 1 the first run sees
                // page "1" and CurrentPage then becomes 2.
                CurrentPage++;

                if (startPageIndex == 0)
                    startPageIndex = 1;

                startPageIndex += currentPageSize;

                InternalProcess(context, 0);

                // Stops when the token at WhilePath differs from WhilePathValue, ignoring case; a
                // missing token does not stop the loop.
                if (!string.IsNullOrEmpty(WhilePath))
                {
                    var whilePathMatch = context.FetchResult.SelectToken(WhilePath);

                    if (whilePathMatch != null)
                    {
                        if (!string.Equals(whilePathMatch.ToObject<string>(), WhilePathValue, StringComparison.OrdinalIgnoreCase))
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(NextPath))
                {
                    var nextValue = context.FetchResult.SelectToken(NextPath);
                    if (nextValue == null)
                        break;

                    next_value = nextValue.ToObject<string>();

                    // A numeric next value below CurrentPage ends the loop. For example, after
                    // page 1 (CurrentPage 2), a next of "2" continues and a next of "1" stops. The
                    // value is expanded into the Next parameter on the following pass.
                    if (int.TryParse(next_value, out int testInt))
                    {
                        if (testInt < CurrentPage)
                        {
                            break;
                        }
                        TotalPages = CurrentPage + 1;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(next_value))
                        {
                            break;
                        }
                        TotalPages = CurrentPage + 1;
                    }
                }
                else
                {
                    // Counts the top-level items of the result, or of the token at ElementPath.
                    // Any items allow another page, so only an empty page ends this mode. Count
                    // advances by the items seen, for example 1, 101, 201 for pages of 100 items.
                    var resultCount = context.FetchResult == null ? 0 : string.IsNullOrEmpty(ElementPath) ? context.FetchResult.Count() : (context.FetchResult.SelectToken(ElementPath)?.Count() ?? 0);
                    if (resultCount > 0)
                    {
                        TotalPages = CurrentPage + 1;
                    }
                    currentIndex += resultCount;
                }

            } while (CurrentPage < TotalPages && !context.StopRequested);

            next();
        }
    }
}
