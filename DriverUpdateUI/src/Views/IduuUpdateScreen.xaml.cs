/*
 * Code-behind for the self-update screen; it only loads its XAML content.
 */
namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for IduuUpdateScreen.xaml</summary>
    ///
    public partial class IduuUpdateScreen
    {
        public IduuUpdateScreen()
        {
            InitializeComponent();
        }
    }
}
