using System;
using DriverUpdateUI.repository;
using DriverUpdateUI.Properties;
using IDUUDetection;
namespace DriverUpdateUI.ViewModels
{
    /// <summary>
    /// Builds the header and the install list for the detected product.
    /// </summary>
    public class InstallManagerVM
    {
        public InstallManagerVM(CurrentProduct currentProduct, IDriverDownloadInstallService driversDownloadService, MainpageButtonsVM manMainpageButtonsVm)
        {
            // Only an Intel motherboard shows product line and name in the header. Other products
            // show just the OS and a component image.
            if (currentProduct.IsIntelMotherboard)
            {
                AvailableDriversHeaderVM = new AvailableDriversHeaderVM
                {
                    OperatingSystem = currentProduct.OperatingSystem.Name,
                    ShowOptions = false,
                    ProductLine = currentProduct.ProductLine.Name,
                    ProductName = currentProduct.ProductName.Name,
                    ImageSource = "Resources/Pictures/IntelBoard.png",
                    ProductLineId = currentProduct.ProductLine.Id,
                    ProductNameId = currentProduct.ProductName.Id,
                    OperatingSystemId = currentProduct.OperatingSystem.Id

                };
            }
            else
            {
                AvailableDriversHeaderVM = new AvailableDriversHeaderVM
                {
                    OperatingSystem = currentProduct.OperatingSystem.Name,
                    ShowOptions = false,
                    ImageSource = "Resources/Pictures/IntelComponent.png",
                    OperatingSystemId = currentProduct.OperatingSystem.Id
                };
            }
            // Building the list loads the install queue and starts installing straight away.
            InstallList = new InstallDriverListVM(driversDownloadService,manMainpageButtonsVm);
        }
        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }
        public InstallDriverListVM InstallList { get; set; }
    }  
}
