/*
 * Hides the page's navigation bar, then binds the page to a view model built from the card and
 * translations once navigation parameters are assigned.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetGPSLocation : ContentPage, INavigationParameters
	{
		private Card _card;
		private SetGPSLocationViewModel.ISetGPSLocationTranslations _translations;

		public Dictionary<string, object> NavigationParameters
		{
			set
			{
				// Both keys must be present and of the cast types, or the indexer or cast throws.
				_card = (Card)value["Card"];
				_translations = (SetGPSLocationViewModel.ISetGPSLocationTranslations)value["Translations"];
				// Runs last because the view model reads both fields.
				InitPage();
			}
		}


		public SetGPSLocation()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}

		private void InitPage()
		{
			BindingContext = new SetGPSLocationViewModel(_card, _translations);
		}
	}
}
