/*
 * Declares asynchronous access to stored tables: lookup by name or id, listing, column and schema
 * reads, adding, updating, deleting, creating, truncating and column changes. It also covers
 * row-level reads and writes addressed by a list name. Most schema-changing calls return
 * Task<bool> as an outcome flag.
 */
using Belverel.Console.Library.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belverel.Console.Library.Interfaces
{
  public interface IStoreTableDataService
  {
    Task<StoreTable> StoreTableGetAsync(string name);

    Task<StoreTable> StoreTableGetAsync(int id);

    Task<ICollection<StoreTable>> StoreTableGetListAsync();

    Task<IList<StoreTableColumn>> StoreTableGetColumnsAsync(StoreTable storeTable);

    Task StoreTableAddAsync(StoreTable storeTable);

    Task StoreTableUpdateAsync(StoreTable storeTable);

    Task StoreTableDeleteAsync(StoreTable storeTable);

    Task<WebStoreTableSchema> StoreTableGetSchemaAsync(StoreTable storeTable);

    Task<bool> StoreTableCreateAsync(WebStoreTable table);

    Task<bool> StoreTableTruncateAsync(StoreTable storeTable);

    Task<bool> StoreTableColumnAddAsync(StoreTable storeTable, WebStoreTableColumn column);

    Task<bool> StoreTableColumnDropAsync(StoreTable storeTable, WebStoreTableColumn column);

    Task<bool> StoreTableCheckIsViewAsync(StoreTable storeTable);

    Task<int> StoreTableGetRowCountAsync(StoreTable table);

    Task<DateTime?> LastChangeAsync(string list);

    Task<DateTime?> LastChangeAsync(StoreTable st);

    /// <summary>
    /// Yields rows as string-to-object dictionaries, selected by a WebStoreFilter.
    /// </summary>
    Task<IEnumerable<IDictionary<string, object>>> InAsync(string list, WebStoreFilter options);

    Task<WebStoreResult> GetAsync(string list, WebStoreOptions options);

    /// <summary>
    /// AddAsync returns IList&lt;int&gt;, while the synchronous IWebStoreDataService.Add returns
    /// IList&lt;object&gt;.
    /// </summary>
    Task<IList<int>> AddAsync(string list, WebStoreItems items);

    Task UpdateAsync(string list, WebStoreItems items);

    Task DeleteAsync(string list, WebStoreItems items);

    /// <summary>
    /// This is the only member here that does not return a Task.
    /// </summary>
    string GetNewTableName();

    Task ColumnMoveTo(StoreTable table, StoreTableColumn column, int index);
  }
}
