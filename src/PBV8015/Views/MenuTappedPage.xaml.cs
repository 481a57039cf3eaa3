/*
 * Tabbed page whose constructor only loads its XAML-defined content.
 */
using Xamarin.Forms;

namespace PBV8015.Views
{
    public partial class MenuTappedPage : TabbedPage
    {
        public MenuTappedPage()
        {
            InitializeComponent();
        }
    }
}
