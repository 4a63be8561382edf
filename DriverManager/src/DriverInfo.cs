/*
 * Defines an exception that carries only a message, and an extension method that renders a
 * DriverInfo as plain text for debugging. The extension only reads the object's fields and returns
 * a new string, writing one "label: value" line per field in a fixed order.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IDUUInstall;
using Microsoft.Win32;
using DriverInfoNamespace;

namespace Driver_Manager
{
    /// <summary>
    /// Adds no state of its own; the text passed to the constructor becomes the exception's Message
    /// through the base constructor.
    /// </summary>
    class DriverUnavailable : Exception
    {
        public DriverUnavailable(string s)
            : base(s)
        {

        }
    }

    /// <summary>
    /// Static holder needed so ToDebugString can be called with instance syntax on any DriverInfo
    /// value.
    /// </summary>
    public static class DriverInfoExtension
    {
        /// <summary>
        /// Each label is written with Append and its value with AppendLine, so every entry sits on
        /// its own line. A null string value leaves just the label followed by a line break.
        /// </summary>
        public static string ToDebugString(this DriverInfo driverInfo)
        {
            StringBuilder returnValue = new StringBuilder();

            returnValue.Append("availablePackageDate: ");
            returnValue.AppendLine(driverInfo.availablePackageDate);

            returnValue.Append("availablePackageName: ");
            returnValue.AppendLine(driverInfo.availablePackageName);

            returnValue.Append("availablePackagePath: ");
            returnValue.AppendLine(driverInfo.availablePackagePath);

            returnValue.Append("availablePackageVersion: ");
            returnValue.AppendLine(driverInfo.availablePackageVersion);

            returnValue.Append("currentDriverDate: ");
            returnValue.AppendLine(driverInfo.currentDriverDate);

            returnValue.Append("currentDriverDescription: ");
            returnValue.AppendLine(driverInfo.currentDriverDescription);

            returnValue.Append("currentDriverInstalled: ");
            // This field, like hardwareFound below, goes through ToString before it is appended,
            // unlike the string fields.
            returnValue.AppendLine(driverInfo.currentDriverInstalled.ToString());

            returnValue.Append("currentDriverManufacturer: ");
            returnValue.AppendLine(driverInfo.currentDriverManufacturer);

            returnValue.Append("currentDriverVersion: ");
            returnValue.AppendLine(driverInfo.currentDriverVersion);

            returnValue.Append("currentPackageDate: ");
            returnValue.AppendLine(driverInfo.currentPackageDate);

            returnValue.Append("currentPackageVersion: ");
            returnValue.AppendLine(driverInfo.currentPackageVersion);

            returnValue.Append("hardwareFound: ");
            returnValue.AppendLine(driverInfo.hardwareFound.ToString());

            returnValue.Append("hwDescription: ");
            returnValue.AppendLine(driverInfo.hwDescription);

            returnValue.Append("hwSignature: ");
            returnValue.AppendLine(driverInfo.hwSignature);

            returnValue.Append("installErrorInfo: ");
            returnValue.AppendLine(driverInfo.installErrorInfo);

            returnValue.Append("registrySubkey: ");
            returnValue.AppendLine(driverInfo.registrySubkey);

            returnValue.Append("registrySuccessValue: ");
            returnValue.AppendLine(driverInfo.registrySuccessValue);

            returnValue.Append("registryVersionValue: ");
            returnValue.AppendLine(driverInfo.registryVersionValue);

            // Returns the whole block of lines, ending with a line terminator after the last
            // entry.
            return returnValue.ToString();
        }
    }
}
