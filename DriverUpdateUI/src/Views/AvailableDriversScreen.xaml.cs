using System.Diagnostics;
using System.Windows.Navigation;

namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for AvailableDriversScreen.xaml</summary>
    ///
    public partial class AvailableDriversScreen
    {
        public AvailableDriversScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens an older driver's OEM link in the browser.
        /// </summary>
        private void OpenLink(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
