// Test helper: a driver package's installer. It sets the DriverVersion of the devices whose
// HardWareID holds INSTALLER_DEVICE to INSTALLER_VERSION (environment variables), in the WMI
// repository's Win32_PnPSignedDriver.xml (folder in WMI_REPOSITORY).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Installer
{
    static class Program
    {
        static void Main()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("WMI_REPOSITORY"), "Win32_PnPSignedDriver.xml");
            XDocument doc = XDocument.Load(file);
            foreach (XElement device in doc.Root.Elements().Where(e => ((string)e.Attribute("HardWareID")).Contains(Environment.GetEnvironmentVariable("INSTALLER_DEVICE"))))
            {
                device.SetAttributeValue("DriverVersion", Environment.GetEnvironmentVariable("INSTALLER_VERSION"));
            }
            doc.Save(file);
        }
    }
}
