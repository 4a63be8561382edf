/*
 * Code-behind for the home screen; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for HomeScreen.xaml</summary>
    ///
    public partial class HomeScreen
    {
        public HomeScreen()
        {
            InitializeComponent();
        }
    }
}
