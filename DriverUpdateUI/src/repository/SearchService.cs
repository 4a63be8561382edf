/*
 * Runs driver searches against a DriverManager and turns its results into UI-facing objects.
 * AutomaticSearch asks the manager to detect the machine and lists its drivers, while ManualSearch
 * lists drivers for a chosen motherboard and OS. The three Get...List methods feed the product
 * line, product name and OS choices a manual search needs. Each successful search records the
 * product it describes in CurrentlySelectedProduct and returns it with the drivers and the
 * manager's OS data.
 */
using Driver_Manager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IDUUDetection;

namespace DriverUpdateUI.repository
{
    /// <summary>
    /// Describes the product a search was run for; the nested objects are not null in any result
    /// built here, though some Ids stay 0.
    /// </summary>
    public class CurrentProduct
    {
        public ProductLine ProductLine { get; set; }

        public ProductName ProductName { get; set; }

        public OperatingSystem OperatingSystem { get; set; }

        public bool IsIntelMotherboard { get; set; }
    }

    public class ProductLine
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class ProductName
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Inside this namespace this class hides System.OperatingSystem, so the bare name
    /// OperatingSystem in this file means this type.
    /// </summary>
    public class OperatingSystem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class SearchService : ISearchService
    {
        private readonly DriverManager _driverManager;

        public CurrentProduct CurrentlySelectedProduct { get; set; }

        public SearchResult AutomaticSearch()
        {
            List<Driver_Manager.Driver> drivers;
            try
            {
                // Detection fills the manager's Drivers and Detected* properties read below, so it
                // must run before them.
                _driverManager.AutoDetectDrivers();
            }
            catch (Exception ex)
            {
                Journal.TraceError("Error Loading one or more of the support DLL's. Exception Reported: " + ex.Message, false);
                if (ex.InnerException != null)
                {
                    Journal.TraceError(ex.InnerException.Message, false);
                }
                Journal.TraceError("Stack Trace: " + ex.StackTrace, false);
                // On failure the result has no drivers, empty product objects and a null OSList,
                // and CurrentlySelectedProduct keeps its earlier value.
                return new SearchResult()
                {
                    Drivers = new List<DriverResult>(),
                    CurrentProduct = new CurrentProduct() { OperatingSystem = new OperatingSystem(),
                    ProductLine = new ProductLine(),
                    ProductName = new ProductName()}
                };

            }
            drivers = _driverManager.Drivers;
            CurrentlySelectedProduct = new CurrentProduct
            {
                OperatingSystem = new OperatingSystem { Name = _driverManager.DetectedOperatingSystem, Id = _driverManager.OSID },
                ProductLine = new ProductLine { Name = _driverManager.DetectedChipset },
                ProductName = new ProductName { Name = _driverManager.DetectedMotherboard, Id = _driverManager.DetectedMotherboardId },
                IsIntelMotherboard = _driverManager.IsMotherboardIntel,
            };

            return new SearchResult()
            {
                Drivers = drivers.Select(x => new DriverResult
                {
                    FileURL = x.File_Url,
                    Description = x.Driver_Details,
                    Title = x.Driver_Name,
                    IsCurrent = x.IsCurrent,
                    Is4ID = x.Is4ID,
                    InstalledVersion = x.Installed_Version,
                    LatestVersion = x.Version,
                    FileName = x.File_Name,
                    Type = x.Type.ToUpper(),
                    SupportedOSID = x.Supported_OS_ID,
                    IsSelectedForDownload = x.IsSelectedForDownload
                }).ToList(),
                CurrentProduct = CurrentlySelectedProduct,
                OSList = _driverManager.OSDataList
            };
        }

        public SearchResult ManualSearch(int motherboardId, int osId, string osName, string productLine, string productName)
        {
            List<Driver_Manager.Driver> drivers = _driverManager.GetSupportedDrivers(osId, motherboardId, false);

            CurrentlySelectedProduct = new CurrentProduct
            {
                OperatingSystem = new OperatingSystem { Name = osName, Id = osId },
                ProductLine = new ProductLine { Name = productLine },
                ProductName = new ProductName { Name = productName, Id = motherboardId },
                IsIntelMotherboard = true,
            };

            return new SearchResult()
            {
                Drivers = drivers.Select(x => new DriverResult
                {
                    FileURL = x.File_Url,
                    Description = x.Driver_Details,
                    Title = x.Driver_Name,
                    IsCurrent = x.IsCurrent,
                    Is4ID = x.Is4ID,
                    InstalledVersion = x.Installed_Version,
                    LatestVersion = x.Version,
                    FileName = x.File_Name,
                    SupportedOSID = x.Supported_OS_ID,
                    Type = x.Type.ToUpper()
                }).ToList(),
                CurrentProduct = CurrentlySelectedProduct,
                OSList = _driverManager.OSDataList
            };
        }

        /// <summary>
        /// The parameterless constructor builds its own DriverManager, so it shares no state with
        /// services given a manager.
        /// </summary>
        public SearchService() : this(new DriverManager())
        {
        }

        public SearchService(DriverManager driverManager)
        {
            _driverManager = driverManager;
        }

        /// <summary>
        /// The three list methods chain: a ProductLine Id selects product names, a ProductName Id
        /// selects operating systems, and those ProductName and OS Ids are what ManualSearch takes.
        /// </summary>
        public IEnumerable<ProductLine> GetProductLineList()
        {
            return _driverManager.GetProductLines().
                Select(fromProductLine => new ProductLine { Id = fromProductLine.Id, Name = fromProductLine.Name }).ToList();
        }

        public IEnumerable<ProductName> GetProductNameList(int productLineId)
        {
            return _driverManager.GetMotherboards(productLineId).
                Select(motherboard => new ProductName { Id = motherboard.Id, Name = motherboard.Name }).ToList();
        }

        public IEnumerable<OperatingSystem> GetOperatingSystemList(int productNameId)
        {
            return _driverManager.GetOperatingSystems(productNameId)
                .Select(os => new OperatingSystem { Id = os.Id, Name = os.Name }).ToList();
        }
    }

    public class SearchResult
    {
        public CurrentProduct CurrentProduct { get; set; }

        public List<DriverResult> Drivers { get; set; }

        /// <summary>
        /// OS data from the manager keyed by an int; null when automatic detection fails.
        /// </summary>
        public Dictionary<int, OS> OSList { get; set; }
    }

    public class DriverResult
    {
        /// <summary>
        /// DriverId and FileList are not set by either search here, so they keep their defaults.
        /// </summary>
        public int DriverId { get; set; }

        public string FileURL { get; set; }

        public string Title { get; set; }

        public string InstalledVersion { get; set; }

        public string LatestVersion { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public bool IsCurrent { get; set; }

        public bool Is4ID { get; set; }

        public bool IsSelectedForDownload { get; set; }

        public string FileName { get; set; }

        public List<DriverUpdateUI.ViewModels.AvailableFileInfoVM> FileList { get; set; }

        public List<int> SupportedOSID { get; set; }
    }
}
