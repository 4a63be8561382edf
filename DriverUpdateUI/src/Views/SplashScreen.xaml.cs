/*
 * Code-behind for the splash screen; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for SplashScreen.xaml</summary>
    ///
    public partial class SplashScreen
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
