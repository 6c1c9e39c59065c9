/*
 * A content view whose constructor only loads its compiled XAML layout and adds no behaviour of
 * its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mimichat.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutHeader : ContentView
    {
        public FlyoutHeader()
        {
            InitializeComponent();
        }
    }
}
