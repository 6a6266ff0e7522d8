/*
 * Declares synchronous table access keyed by list name: table and schema lookup, listing, filtered
 * or option-driven reads, last-change time, and adding, updating and deleting items.
 */
using Belverel.Console.Library.Entities;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Interfaces
{
  public interface IWebStoreDataService
  {
    WebStoreTable StoreTableGet(string list);

    WebStoreTableSchema StoreTableGetSchema(WebStoreTable st);

    IEnumerable<WebStoreTable> StoreTableGetList();

    WebStoreResult StoreTableGet(string list, WebStoreOptions options);

    /// <summary>
    /// Returns loosely typed objects, unlike the option-based overload, which returns a
    /// WebStoreResult.
    /// </summary>
    IEnumerable<object> StoreTableGet(string list, WebStoreFilter options);

    DateTime? LastChange(string list);

    IList<object> Add(string list, WebStoreItems items);

    void Update(string list, WebStoreItems items);

    void Delete(string list, WebStoreItems items);
  }
}
