/*
 * Builds the checkbox rows for the current drivers. The header view model's GroupDrivers first
 * merges the incoming list, and how it groups depends on whether the search was manual. Each
 * grouped value then becomes one AvailableDriverInfoVM, copied field by field. Every row starts
 * enabled and downloadable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DriverUpdateUI.repository;

namespace DriverUpdateUI.ViewModels
{
    /// <summary>
    /// The rows of the current (latest) drivers, grouped by title. A row starts ticked when the
    /// driver manager selected it for download.
    /// </summary>
    public class AvailableDriversListVM
    {
        public AvailableDriversListVM(List<DriverResult> latestDrivers, AvailableDriversHeaderVM availableDriversHeaderVM, MainpageButtonsVM mainpageButtonsVM)
        {
            AvailableDriverInfoVMs = new ObservableCollection<AvailableDriverInfoVM>();

            // Only the Value of each grouped entry is used. Passing IsManualSearch lets the
            // grouping differ between a manual search and an automatic one.
            foreach (var driver in availableDriversHeaderVM.GroupDrivers(latestDrivers, mainpageButtonsVM.IsManualSearch))
            {
                // The translated type falls back to the raw type when no resource matches, so
                // "GRAPHICS" stays "GRAPHICS" if DriverType_GRAPHICS is absent.
                AvailableDriverInfoVMs.Add(new AvailableDriverInfoVM
                {
                    IsChecked = driver.Value.IsSelectedForDownload,
                    IsEnabled = true,
                    IsDownloadable = true,
                    DriverId = driver.Value.DriverId,
                    FileURL = driver.Value.FileURL,
                    Title = driver.Value.Title,
                    Description = driver.Value.Description,
                    InstalledVersion = driver.Value.InstalledVersion,
                    LatestVersion = driver.Value.LatestVersion,
                    Type = driver.Value.Type,
                    TranslatedType = Common.GetTranslatedType(driver.Value.Type),
                    Is4ID = driver.Value.Is4ID,
                    FileList = driver.Value.FileList
                });
            }
        }

        /// <summary>
        /// The view binds to this collection, which is filled once in the constructor.
        /// </summary>
        public ObservableCollection<AvailableDriverInfoVM> AvailableDriverInfoVMs { get; set; }
    }
}
