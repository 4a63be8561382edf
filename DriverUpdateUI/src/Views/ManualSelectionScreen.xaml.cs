/*
 * Code-behind for the manual selection screen; it only loads its XAML.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for ManualSelectionScreen.xaml</summary>
    ///
    public partial class ManualSelectionScreen
    {
        public ManualSelectionScreen()
        {
            InitializeComponent();
        }
    }
}
