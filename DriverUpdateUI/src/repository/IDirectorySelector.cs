namespace DriverUpdateUI.repository
{
  public interface IDirectorySelector
  {
    /// <summary>
    /// Lets the user pick a folder; null when cancelled.
    /// </summary>
    string GetDirectory(string CurrentSelectedDirectory);
  }
}
