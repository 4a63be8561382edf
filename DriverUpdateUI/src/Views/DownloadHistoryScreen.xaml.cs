/*
 * Code-behind for the download history screen; it only loads its XAML.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for DownloadHistoryScreen.xaml</summary>
    ///
    public partial class DownloadHistoryScreen
    {
        public DownloadHistoryScreen()
        {
            InitializeComponent();
        }
    }
}
