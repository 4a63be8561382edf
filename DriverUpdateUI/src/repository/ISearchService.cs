/*
 * Declares driver search, either automatic or manual from chosen ids and names, plus lookup lists
 * where each list is narrowed by an id from the previous one.
 */
using System.Collections.Generic;

namespace DriverUpdateUI.repository
{
  public interface ISearchService
  {
    SearchResult AutomaticSearch();

    SearchResult ManualSearch(int motherboardId, int osId, string osName, string productLine, string productName);

    IEnumerable<ProductLine> GetProductLineList();

    IEnumerable<ProductName> GetProductNameList(int productLineId);

    IEnumerable<OperatingSystem> GetOperatingSystemList(int productNameId);
  }
}
