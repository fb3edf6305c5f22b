/*
 * Code-behind for a compiled XAML resource dictionary; constructing it loads the markup's
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ralriNia.Themes
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DefaultTheme : ResourceDictionary
	{
		public DefaultTheme ()
		{
			InitializeComponent ();
		}
	}
}
