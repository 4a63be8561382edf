/*
 * Code-behind for the download screen; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for DownloadScreen.xaml</summary>
    ///
    public partial class DownloadScreen
    {
        public DownloadScreen()
        {
            InitializeComponent();
        }
    }
}
