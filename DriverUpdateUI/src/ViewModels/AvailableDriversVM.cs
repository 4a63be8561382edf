/*
 * Splits one SearchResult into the three parts of the results screen: a header built from the
 * current product, a list of drivers with IsCurrent set, and a list of those without it. Both
 * lists take the header and the buttons view model to group their drivers, so the header must be
 * built first. The older list is then linked to the finished current list.
 */
using System.Linq;
using DriverUpdateUI.repository;

namespace DriverUpdateUI.ViewModels
{
    /// <summary>
    /// The search results screen: the product header, the current drivers and the older ones.
    /// </summary>
    public class AvailableDriversVM
    {
        public AvailableDriversVM(SearchResult results, string downloadDirectory, IAvailableDriversService availableDriversService,
                                  IDirectorySelector directorySelector, MainpageButtonsVM mainpageButtonsVM)
        {
            var product = results.CurrentProduct;
            // An Intel motherboard gets the board picture and hides the OEM link. Any other
            // product gets the component picture and shows the link.
            AvailableDriversHeaderVM = new AvailableDriversHeaderVM
            {
                OperatingSystem = product.OperatingSystem.Name,
                OperatingSystemId = product.OperatingSystem.Id,
                ProductLine = product.ProductLine.Name,
                ProductName = product.ProductName.Name,
                ProductNameId = product.ProductName.Id,
                ImageSource = product.IsIntelMotherboard ? "Resources/Pictures/IntelBoard.png" : "Resources/Pictures/IntelComponent.png",
                IsOEMLinkVisible = !product.IsIntelMotherboard,
                ShowOptions = true,
                DownloadDirectory = downloadDirectory,
                OSList = results.OSList,
                directorySelector = directorySelector
            };
            // The two filters are complementary, so each driver lands in exactly one of the two
            // lists.
            AvailableDriversListVM = new AvailableDriversListVM(results.Drivers.Where(x => x.IsCurrent).ToList(),
                AvailableDriversHeaderVM, mainpageButtonsVM);
            OlderDriversListVM = new OlderDriversListVM(results.Drivers.Where(x => !x.IsCurrent).ToList(),
                availableDriversService, AvailableDriversHeaderVM, mainpageButtonsVM);
            // This needs AvailableDriversListVM already built, so it must stay after both list
            // constructors.
            OlderDriversListVM.SetLatestDrivers(AvailableDriversListVM);
        }

        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }

        public AvailableDriversListVM AvailableDriversListVM { get; set; }

        public OlderDriversListVM OlderDriversListVM { get; set; }
    }
}
