/*
 * Turns install and download status enum values into localized UI text. The resource key is built
 * from the value's name: for install statuses, a value named Installed gives
 * DriverUpdateUI:Resources:InstallList_Status_Installed. The key is then resolved through a
 * WPFLocalizeExtension LocExtension, and each resolution runs under one static lock.
 */
using WPFLocalizeExtension.Extensions;
using WPFLocalizeExtension.Providers;

namespace DriverUpdateUI.ViewModels
{
    public static class StatusExtensions
    {
        public static string ToTranslatedString(this InstallDriverStatus status)
        {
            return GetUIString($"DriverUpdateUI:Resources:InstallList_Status_{status}");
        }

        public static string ToTranslatedString(this DownloadDriverStatus status)
        {
            return GetUIString($"DriverUpdateUI:Resources:DownloadList_Status_{status}");
        }

        public static string GetUIString(string key)
        {
            var locExtension = new LocExtension(key);
            string result;
            lock (_locker)
            {
                locExtension.ResolveLocalizedValue(out result);
            }
            return result;
        }

        private static readonly object _locker = new object();
    }
}
