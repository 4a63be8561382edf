/*
 * Declares application settings for downloads, language and directories; the components URL is
 * read-only, and IsInstallsPending is typed as a string.
 */
namespace DriverUpdateUI.repository
{
  public interface ISettingsRepository
  {
    int ConcurrentDownloads { get; set; }

    string Language { get; set; }

    string DownloadDirectory { get; set; }

    string LogDirectory { get; set; }

    string IntelComponentsUrl { get; }

    string IsInstallsPending { get; set; }

    void UpdateDriverManagerSettings();
  }
}
