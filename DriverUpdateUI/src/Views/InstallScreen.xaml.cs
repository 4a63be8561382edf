/*
 * Code-behind for the install screen; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for InstallScreen.xaml</summary>
    ///
    public partial class InstallScreen
    {
        public InstallScreen()
        {
            InitializeComponent();
        }
    }
}
