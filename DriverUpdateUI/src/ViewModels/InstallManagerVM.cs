/*
 * Builds the two parts of the install screen: a header describing the detected product and
 * operating system, and the install list. Constructing the install list starts installing queued
 * drivers right away.
 */
using System;
using DriverUpdateUI.repository;
using DriverUpdateUI.Properties;
using IDUUDetection;
namespace DriverUpdateUI.ViewModels
{
    public class InstallManagerVM
    {
        public InstallManagerVM(CurrentProduct currentProduct, IDriverDownloadInstallService driversDownloadService, MainpageButtonsVM mainpageButtonsVm)
        {
            AvailableDriversHeaderVM = CreateHeader(currentProduct);
            // The same MainpageButtonsVM is passed on, so the install list can disable and count
            // on the main page buttons.
            InstallList = new InstallDriverListVM(driversDownloadService,mainpageButtonsVm);
        }

        /// <summary>
        /// The product header of the install and download screens.
        /// </summary>
        public static AvailableDriversHeaderVM CreateHeader(CurrentProduct currentProduct)
        {
            // Intel boards get product line and product name with their IDs and the board picture.
            // Other products get only the operating system and a component picture, leaving the
            // product fields at their defaults. ShowOptions is false in both cases.
            if (currentProduct.IsIntelMotherboard)
            {
                return new AvailableDriversHeaderVM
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
                return new AvailableDriversHeaderVM
                {
                    OperatingSystem = currentProduct.OperatingSystem.Name,
                    ShowOptions = false,
                    ImageSource = "Resources/Pictures/IntelComponent.png",
                    OperatingSystemId = currentProduct.OperatingSystem.Id
                };
            }
        }
        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }
        public InstallDriverListVM InstallList { get; set; }
    }  
}
