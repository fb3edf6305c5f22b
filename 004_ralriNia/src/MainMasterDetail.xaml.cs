using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared;

namespace ralriNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMasterDetail : MasterDetailPage
	{
		public MainMasterDetail()
		{
            // The page registers itself before InitializeComponent, so the hamburger methods can
            // reach it from here on.
            ralriNia.General.RegisterMasterDetailPage(this);

			MasterBehavior = MasterBehavior.SplitOnLandscape;
			NavigationPage.SetHasNavigationBar(this, false); //hack, anders crash bij start om nieuwe pagina's aan masterdetail pagina toe te voegen
			InitializeComponent();
		}
	}
}
