using System;
using System.Collections.Generic;
using ZXing.Net.Mobile.Forms;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels;
using Evrovo.Xamarin.Shared.Controls;
using Evrovo.Xamarin.Shared.Converters;
using Evrovo.Xamarin.Shared.Effects;
using LabelHtml.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using Xamarin.Forms.Internals;

namespace Evrovo.Xamarin.Shared.Views.Cards {
	public partial class CardInfo : ContentPage, INavigationParameters {
		// Not built: another code base's fields and constructor; the constructor is CardInfo.xaml.cs's.
#if false
		#region Runtime Variables
		CardViewModel viewModel;

		int EntityType;
		string cardIdEntityGuid;

		#endregion

		#region Constructors
		public CardInfo() {
			InitializeComponent();

			viewModel = new CardViewModel();
			BindingContext = viewModel;

			IsBusyView = CardValuesGrid;
		}
		#endregion
#endif

		#region Layout
		TopBar topBar;
		GridView CardValuesGrid;

		void BuildLayout() {
			var base64ToImageSource = new Base64ToImageSourceConverter();

			var resources = Resources;
			resources.Add("Base64ToImageSource", base64ToImageSource);
			resources.Add("ItemTappedEventArgsToTappedItemConverter", new ItemTappedEventArgsToTappedItemConverter());
			resources.Add("NotNull", new NotNullConverter());
			resources.Add("cardImage", new Style(typeof(Image)) {
				Setters = {
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = View.MarginProperty, Value = new Thickness(10) }
				}
			});
			resources.Add("cardHeader", new Style(typeof(StackLayout)) {
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey400") },
					new Setter { Property = StackLayout.SpacingProperty, Value = 0d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d },
					new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10, 0, 10, 0) },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0) }
				}
			});
			resources.Add("cardHeaderLabel", new Style(typeof(Label)) {
				Setters = {
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
				}
			});
			resources.Add("cardRelatedItemsGridView", new Style(typeof(GridView)) {
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey200") },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
					new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) }
				}
			});
			resources.Add("cardInfoGridView", new Style(typeof(GridView)) {
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("White") },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
					new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) }
				}
			});
			resources.Add("cardFieldNameLabel", new Style(typeof(Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font18") }
				}
			});
			resources.Add("cardFieldValueMultipleLabel", new Style(typeof(Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font16") },
					new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("BaseColor") },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 10, 0) }
				}
			});
			resources.Add("cardFieldValueLabel", new Style(typeof(Label)) {
				Setters = {
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
					new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("BaseColor") },
					new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font16") }
				}
			});
			resources.Add("cardFieldValueHtmlLabel", new Style(typeof(HtmlLabel)) {
				Setters = {
					new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("BaseColor") },
					new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("Font16") }
				}
			});
			resources.Add("cardFieldValueButton", new Style(typeof(Frame)) {
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Grey300") },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0, 5, 0, 5) },
					new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10) }
				}
			});
			resources.Add("listSeparatorBoxView", new Style(typeof(BoxView)) {
				Setters = {
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("White") },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 0.5 }
				}
			});
			Resources = resources;

			SetValue(SafeAreaPaddingEffect.SafeDirectionsProperty, Directions.Bottom);
			Effects.Add(new SafeAreaPaddingEffect());

			var appearingBehavior = new EventToCommandBehavior();
			appearingBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Appearing");
			appearingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "AppearingCommand");
			Behaviors.Add(appearingBehavior);

			// Top bar
			topBar = new TopBar();
			topBar.SetBinding(TopBar.TitleProperty, "DisplayName");
			topBar.SetValue(TopBar.VisibleElementsProperty, TopBar.Elements.BackButton | TopBar.Elements.Title | TopBar.Elements.MoreButton);
			topBar.SetBinding(TopBar.BackCommandProperty, "GoBackCommand");
			topBar.SetBinding(TopBar.MoreOptionsProperty, "CardMoreOptions");
			topBar.SetValue(TopBar.MoreButtonPopupWidthProperty, 280);

			// Card image
			var cardImage = new Image { Aspect = Aspect.AspectFit };
			cardImage.SetDynamicResource(VisualElement.StyleProperty, "cardImage");
			cardImage.SetBinding(Image.SourceProperty, new Binding("CardImageBase64", converter: base64ToImageSource));
			cardImage.SetBinding(VisualElement.IsVisibleProperty, "CardImagePresent");

			// Related documents
			var documentsHeaderLabel = new Label();
			documentsHeaderLabel.SetDynamicResource(VisualElement.StyleProperty, "cardHeaderLabel");
			documentsHeaderLabel.SetBinding(Label.TextProperty, "Translations.cardDocuments");
			var documentsHeader = new StackLayout { Children = { documentsHeaderLabel } };
			documentsHeader.SetDynamicResource(VisualElement.StyleProperty, "cardHeader");

			var documentsGridView = new GridView();
			documentsGridView.SetDynamicResource(VisualElement.StyleProperty, "cardRelatedItemsGridView");
			documentsGridView.SetBinding(GridView.ItemsSourceProperty, "RelatedDocuments");
			documentsGridView.SetBinding(GridView.ItemTappedCommandProperty, "OpenDocumentCommand");
			documentsGridView.SetValue(GridView.MaxColumnsProperty, 1);
			documentsGridView.SetValue(Grid.ColumnSpacingProperty, 0d);
			documentsGridView.SetValue(Grid.RowSpacingProperty, 0d);
			documentsGridView.SetValue(GridView.TileAutoHeightProperty, true);
			documentsGridView.SetValue(GridView.ItemTemplateProperty, CreateRelatedDocumentTemplate());

			var documentsSection = new StackLayout { Spacing = 0, Children = { documentsHeader, documentsGridView } };
			documentsSection.Triggers.Add(new DataTrigger(typeof(StackLayout)) {
				Binding = new Binding("RelatedDocuments.Length"),
				Value = "0",
				Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
			});

			// Related mobile forms
			var mobileFormsHeaderLabel = new Label();
			mobileFormsHeaderLabel.SetDynamicResource(VisualElement.StyleProperty, "cardHeaderLabel");
			mobileFormsHeaderLabel.SetBinding(Label.TextProperty, "Translations.cardMobileForms");
			var mobileFormsHeader = new StackLayout { Children = { mobileFormsHeaderLabel } };
			mobileFormsHeader.SetDynamicResource(VisualElement.StyleProperty, "cardHeader");

			var mobileFormsGridView = new GridView();
			mobileFormsGridView.SetDynamicResource(VisualElement.StyleProperty, "cardRelatedItemsGridView");
			mobileFormsGridView.SetBinding(GridView.ItemsSourceProperty, "RelatedMobileFormsValues");
			mobileFormsGridView.SetBinding(GridView.ItemTappedCommandProperty, "OpenMobileFormCommand");
			mobileFormsGridView.SetValue(GridView.MaxColumnsProperty, 1);
			mobileFormsGridView.SetValue(Grid.ColumnSpacingProperty, 0d);
			mobileFormsGridView.SetValue(Grid.RowSpacingProperty, 0d);
			mobileFormsGridView.SetValue(GridView.TileAutoHeightProperty, true);
			mobileFormsGridView.SetValue(GridView.ItemTemplateProperty, Resources["RelatedMobileFormTemplate"]);

			var mobileFormsSection = new StackLayout { Spacing = 0, Children = { mobileFormsHeader, mobileFormsGridView } };
			mobileFormsSection.Triggers.Add(new DataTrigger(typeof(StackLayout)) {
				Binding = new Binding("RelatedMobileFormsValues.Length"),
				Value = "0",
				Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
			});

			// Related question lists
			var questionListsHeaderLabel = new Label();
			questionListsHeaderLabel.SetDynamicResource(VisualElement.StyleProperty, "cardHeaderLabel");
			questionListsHeaderLabel.SetBinding(Label.TextProperty, "Translations.cardQuestionLists");
			var questionListsHeader = new StackLayout { Children = { questionListsHeaderLabel } };
			questionListsHeader.SetDynamicResource(VisualElement.StyleProperty, "cardHeader");

			var questionListsGridView = new GridView();
			questionListsGridView.SetDynamicResource(VisualElement.StyleProperty, "cardRelatedItemsGridView");
			questionListsGridView.SetBinding(GridView.ItemsSourceProperty, "RelatedQuestionLists");
			questionListsGridView.SetBinding(GridView.ItemTappedCommandProperty, "OpenQuestionListCommand");
			questionListsGridView.SetValue(GridView.MaxColumnsProperty, 1);
			questionListsGridView.SetValue(Grid.ColumnSpacingProperty, 0d);
			questionListsGridView.SetValue(Grid.RowSpacingProperty, 0d);
			questionListsGridView.SetValue(GridView.TileAutoHeightProperty, true);
			questionListsGridView.SetValue(GridView.ItemTemplateProperty, CreateRelatedQuestionTemplate());

			var questionListsSection = new StackLayout { Spacing = 0, Children = { questionListsHeader, questionListsGridView } };
			questionListsSection.Triggers.Add(new DataTrigger(typeof(StackLayout)) {
				Binding = new Binding("RelatedQuestionLists.Length"),
				Value = "0",
				Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
			});

			// Card properties
			var propertiesHeaderLabel = new Label();
			propertiesHeaderLabel.SetDynamicResource(VisualElement.StyleProperty, "cardHeaderLabel");
			propertiesHeaderLabel.SetBinding(Label.TextProperty, "Translations.cardProperties");
			var propertiesHeader = new StackLayout { Children = { propertiesHeaderLabel } };
			propertiesHeader.SetDynamicResource(VisualElement.StyleProperty, "cardHeader");

			CardValuesGrid = new GridView();
			CardValuesGrid.SetDynamicResource(VisualElement.StyleProperty, "cardInfoGridView");
			CardValuesGrid.SetBinding(GridView.ItemsSourceProperty, "CardValues");
			CardValuesGrid.SetValue(GridView.MaxColumnsProperty, 1);
			CardValuesGrid.SetValue(Grid.ColumnSpacingProperty, 0d);
			CardValuesGrid.SetValue(Grid.RowSpacingProperty, 0d);
			CardValuesGrid.SetValue(GridView.TileAutoHeightProperty, true);
			CardValuesGrid.AutomationId = "CardPropertiesGrid";
			CardValuesGrid.SetValue(GridView.ItemTemplateProperty, new DataTemplate(LoadFieldTemplate));

			var propertiesSection = new StackLayout { Spacing = 0, Children = { propertiesHeader, CardValuesGrid } };

			// Scrollable content
			var contentStack = new StackLayout {
				Spacing = 0,
				Children = { cardImage, documentsSection, mobileFormsSection, questionListsSection, propertiesSection }
			};
			contentStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");

			var scrollView = new ScrollView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0, 0, 0, 0),
				Content = contentStack
			};
			scrollView.SetValue(SafeAreaPaddingEffect.SafeDirectionsProperty, Directions.Right | Directions.Left);
			scrollView.Effects.Add(new SafeAreaPaddingEffect());
			scrollView.Triggers.Add(new DataTrigger(typeof(ScrollView)) {
				Binding = new Binding("IsBusy"),
				Value = "True",
				Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
			});

			var bodyStack = new StackLayout { Spacing = 0, Children = { scrollView } };
			bodyStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");

			// Busy indicator
			var activityIndicator = new ActivityIndicator {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
			activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

			var grid = new Grid {
				ColumnSpacing = 0,
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star }
				}
			};
			grid.Children.Add(topBar, 0, 0);
			grid.Children.Add(bodyStack, 0, 1);
			grid.Children.Add(activityIndicator, 0, 1);

			var pageStack = new StackLayout { Spacing = 0, Children = { grid } };
			AbsoluteLayout.SetLayoutBounds(pageStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(pageStack, AbsoluteLayoutFlags.SizeProportional);

			var absoluteLayout = new AbsoluteLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			absoluteLayout.Children.Add(pageStack);

			Content = absoluteLayout;
		}
		#endregion

		// Not built (to the end of the class): a favourites page of another code base (IFavorites, Session, CardViewModel...).
#if false
		#region Favorites
		void RefreshFavoriteButton() {
			if (cardIdEntityGuid.IsNullOrEmpty() == false) {
				bool isFavorite = DependencyService.Get<IFavorites>().IsFavorite(cardIdEntityGuid);

				topBar.SetFavoriteButtonState(isFavorite);
			}
		}

		void TopBar_FavoriteButtonTapped(object sender, System.EventArgs e) {
			if (cardIdEntityGuid.IsNullOrEmpty() == false) {
				bool isFavorite = DependencyService.Get<IFavorites>().IsFavorite(cardIdEntityGuid);

				isFavorite = !isFavorite;

				topBar.SetFavoriteButtonState(isFavorite);

				SetFavorites(isFavorite);
			}
		}

		void SetFavorites(bool isFavorite) {
			if (cardIdEntityGuid.IsNullOrEmpty() == false) {
				string imageBase64 = null;
				if (viewModel.HasCardImage) {
					imageBase64 = viewModel.CardImageBase64;
				}

				FavoriteData favoriteData = new FavoriteData() {
					EntityId = cardIdEntityGuid,
					EntityType = EntityType,
					Description = viewModel.CardDescription,
					ImageBase64 = imageBase64
				};

				if (isFavorite) {
					DependencyService.Get<IFavorites>().Add(favoriteData);
				}
				else {
					DependencyService.Get<IFavorites>().Remove(favoriteData);
				}

				viewModel.SetFavorites(cardIdEntityGuid, EntityType, isFavorite);
			}
		}
		#endregion

		#region CardInfoReceivedActions
		void  CardInfoReceivedActions() {
			RefreshFavoriteButton();
		}
		#endregion

		#region Notification
		void RefreshCardValues() {
			if (cardIdEntityGuid.IsNullOrEmpty() == false) {
				MainThread.BeginInvokeOnMainThread(async () => {
					SetIsBusy(true);
					try {
						await viewModel.GetCardValues(cardIdEntityGuid, EntityType);
					}
					catch (AppIcatUnauthorizedException) { }
					catch (AppIcatForbiddenException) { }
#if DEBUG
					catch (Exception exception) {
						await DisplayAlert(
											"Notification Arraived (CardInfo)",
											$"Exception Raised\n{exception.Message}\n{exception.StackTrace}",
											"Close");
					}
#else
					catch (Exception) { }
#endif
					finally {
						SetIsBusy(false);
					}
				});
			}
		}

		public void NotificationReceived((int trackerId, int serverTag, string property, Guid touchedGuid)[] pendingNotifications) {
			if (viewModel.CardMobileFormGuid != null) {
				foreach((int trackerId, int serverTag, string property, Guid touchedGuid) in pendingNotifications) {
					if (viewModel.CardIdGuid == touchedGuid) {
						RefreshCardValues();
						break;  // one iteration is enough
					}
				}
			}
		}
		#endregion

		#region Navigation
		public string cardTitleParametersKey = "cardTitleParametersKey";
		public string entityTypeValueParameter = "entityTypeValueParameter";
		public string cardIdParameter = "cardIdParameter";

		public async void ReceiveNavigationParameters(Dictionary<string, object> navigationParameters) {
			SetIsBusy(true);

			if (navigationParameters.ContainsKey(cardTitleParametersKey)) {
				topBar.DisplayName = (string)navigationParameters[cardTitleParametersKey];
			}

			try {
				EntityType = 0;
				if (navigationParameters.ContainsKey(entityTypeValueParameter)) {
					EntityType = (int)navigationParameters[entityTypeValueParameter];
				}

				cardIdEntityGuid = null;
				if (navigationParameters.ContainsKey(cardIdParameter)) {
					cardIdEntityGuid = (string)navigationParameters[cardIdParameter];
					await viewModel.GetCardInfo(cardIdEntityGuid, EntityType);

					CardInfoReceivedActions();
				}
				else {
					cardIdEntityGuid = null;
				}
			}
#if DEBUG
			catch (Exception exception) {
				var task = UserDialogs.CurrentUserDialogs.AlertAsync(exception.Message);
			}
#else 
			catch {
				var task = UserDialogs.CurrentUserDialogs.AlertAsync(Translations.cardInfoNotFound);
			}
#endif
			finally {
				SetIsBusy(false);
			}
		}
		#endregion

		protected async override void OnAppearing() {
			base.OnAppearing();

			if (viewModel.RelatedDocuments.CanBeRefreshed(refreshTimeout)) {
				SetIsBusy(true);
				viewModel.InitiateRelatedItemsProcessing();
				SetIsBusy(false);
			}

			if (viewModel.RelatedMobileFormsValues.CanBeRefreshed(refreshTimeout)) {
				SetIsBusy(true);
				await viewModel.CreateSessionAndOpenCardSession();
				SetIsBusy(false);
			}

			if (viewModel.RelatedQuestionLists.CanBeRefreshed(refreshTimeout)) {
				SetIsBusy(true);
				viewModel.InitiateSessionQuestionsListsProcessing();
				SetIsBusy(false);
			}

			if (HasBeenSubscribedToSessionChanges == false) {
				HasBeenSubscribedToSessionChanges = true;
				MessagingCenter.Subscribe<Session>(this, UserData.SessionValuesChangedTag, (session) => {
					MainThread.BeginInvokeOnMainThread(async () => {
						SetIsBusy(true);
						try {
							await viewModel.CreateSessionAndOpenCardSession();
						}
#if DEBUG
						catch (Exception exception) {
							await DisplayAlert(
												"Exception raised (sessionChange) (CardInfo)",
												$"{exception.Message}\n{exception.StackTrace}",
												"Close");
						}
#endif
						finally {
							SetIsBusy(false);
						}
					});
				});
			}

		}

#endif
	}
}
