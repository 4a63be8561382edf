/*
 * Code-behind for the settings screen; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for SettingsScreen.xaml</summary>
    ///
    public partial class SettingsScreen
    {
        public SettingsScreen()
        {
            InitializeComponent();
        }
    }
}
