using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Evrovo.Xamarin.Shared.ViewModels.Cards;

namespace Evrovo.Xamarin.Shared.Views.Cards
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardInfo : ContentPage, Evrovo.Xamarin.Shared.Navigation.INavigationParameters
	{
		// Not built: constructors of another code base (a parameterless CardInfoViewModel, a CardEntityObject); the constructor is CardInfo.xaml.cs's.
#if false
		public CardInfo()
		{
			InitializeComponent();

			// The view model must exist before the next line, which casts BindingContext back to
			// CardInfoViewModel and hands it this page as its navigation parameter.
			BindingContext = new CardInfoViewModel();

			((CardInfoViewModel)BindingContext).NavigationParameter = this;
		}

		public CardInfo(Evrovo.Standard.Api.Converter.Models.Cards.CardEntityObject cardEntityObject)
			: this()
		{
		}
#endif

		private static DataTemplate CreateRelatedDocumentTemplate()
		{
			// The factory runs once per item, so every related document gets its own view tree
			// bound to that item.
			return new DataTemplate(() =>
			{
				var relatedDocumentStack = new StackLayout
				{
					VerticalOptions = LayoutOptions.StartAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(10),
					Spacing = 0,
					AutomationId = "RelatedDocumentStack"
				};
				// A dynamic resource lets a theme change recolour rows already on screen.
				relatedDocumentStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "Grey200");

				var documentImage = new Image
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Source = "doc.png",
					Margin = new Thickness(0, 0, 10, 0),
					WidthRequest = 30,
					HeightRequest = 30
				};
				relatedDocumentStack.Children.Add(documentImage);

				var relatedDocumentLabel = new Label
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					AutomationId = "RelatedDocumentLabel"
				};
				relatedDocumentLabel.SetDynamicResource(VisualElement.StyleProperty, "cardFieldNameLabel");
				// The "Title" path is resolved on each item at runtime, so a renamed property
				// shows an empty label.
				relatedDocumentLabel.SetBinding(Label.TextProperty, "Title");
				relatedDocumentStack.Children.Add(relatedDocumentLabel);

				var separator = new BoxView
				{
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				separator.SetDynamicResource(VisualElement.StyleProperty, "listSeparatorBoxView");

				// The inner row is horizontal, so this vertical wrapper puts the separator below
				// the icon and title, across the full width.
				var container = new StackLayout
				{
					Spacing = 0,
					Orientation = StackOrientation.Vertical
				};
				container.Children.Add(relatedDocumentStack);
				container.Children.Add(separator);

				return container;
			});
		}
	}
}
