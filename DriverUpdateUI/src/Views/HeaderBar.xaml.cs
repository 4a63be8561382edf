/*
 * Code-behind for the header bar; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for HeaderBar.xaml</summary>
    ///
    public partial class HeaderBar
    {
        public HeaderBar()
        {
            InitializeComponent();
        }
    }
}
