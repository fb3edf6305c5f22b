/*
 * Resource dictionary whose entries are loaded from its paired, build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralriNia.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Without this call, the dictionary stays empty.
            InitializeComponent();
        }
    }
}
