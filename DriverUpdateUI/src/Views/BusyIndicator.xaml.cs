/*
 * Code-behind for the busy indicator; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for BusyIndicator.xaml</summary>
    ///
    public partial class BusyIndicator
    {
        public BusyIndicator()
        {
            InitializeComponent();
        }
    }
}
