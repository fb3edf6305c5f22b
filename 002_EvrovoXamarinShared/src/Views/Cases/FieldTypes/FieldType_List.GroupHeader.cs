/*
 * Builds in code the header view for each group of the list, plus a resource lookup it uses. The
 * outer layout holds two sections that swap on the bound IsSuggestions value: a bold group title
 * with a divider line, and a small centered bar. The header's height comes from IsSuggestions
 * through a converter found by FindResource. Colors and font size are dynamic resources, so they
 * follow theme changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Evrovo.Xamarin.Shared.Behaviors;
using Evrovo.Xamarin.Shared.Converters;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
	public partial class FieldType_List : FieldTypeBase
	{
		private View CreateGroupHeader ()
		{
			var header = new StackLayout ();
			// All bindings resolve against the header's BindingContext. If FindResource returns
			// null, the binding has no converter.
			header.SetBinding (VisualElement.HeightRequestProperty, new Binding ("IsSuggestions", converter: FindResource ("HeaderHeight") as IValueConverter));

			var groupLayout = new StackLayout { Spacing = 0 };
			// The title and divider show only while IsSuggestions is true.
			groupLayout.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsSuggestions"));
			groupLayout.SetDynamicResource (VisualElement.BackgroundColorProperty, "White");

			var titleLayout = new StackLayout { Padding = new Thickness (3) };
			var titleLabel = new Label ();
			titleLabel.SetBinding (Label.TextProperty, new Binding ("GroupName"));
			titleLabel.SetDynamicResource (Label.TextColorProperty, "LightBlue");
			titleLabel.SetDynamicResource (Label.FontSizeProperty, "Font16");
			titleLabel.FontAttributes = FontAttributes.Bold;
			titleLayout.Children.Add (titleLabel);
			groupLayout.Children.Add (titleLayout);

			var divider = new StackLayout { HeightRequest = 1 };
			divider.SetDynamicResource (VisualElement.BackgroundColorProperty, "Grey500");
			divider.HorizontalOptions = LayoutOptions.FillAndExpand;
			groupLayout.Children.Add (divider);
			header.Children.Add (groupLayout);

			// Hidden by default; only the trigger below makes this section visible.
			var suggestionsLayout = new StackLayout { IsVisible = false, Padding = new Thickness (6) };
			suggestionsLayout.SetDynamicResource (VisualElement.BackgroundColorProperty, "White");

			// The trigger compares the bound IsSuggestions with the value "False". On a match it
			// sets IsVisible to true, and it restores the default when the match ends.
			var suggestionsTrigger = new DataTrigger (typeof (StackLayout)) {
				Binding = new Binding ("IsSuggestions"),
				Value = "False"
			};
			suggestionsTrigger.Setters.Add (new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			suggestionsLayout.Triggers.Add (suggestionsTrigger);

			var suggestionsBar = new StackLayout { HeightRequest = 3 };
			suggestionsBar.SetDynamicResource (VisualElement.BackgroundColorProperty, "Grey500");
			suggestionsBar.HorizontalOptions = LayoutOptions.CenterAndExpand;
			suggestionsBar.WidthRequest = 100;
			suggestionsLayout.Children.Add (suggestionsBar);
			header.Children.Add (suggestionsLayout);

			return header;
		}

		private object FindResource (string key)
		{
			// Resources on this view take priority over application resources with the same key.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;

			// Returns null when neither dictionary has the key.
			return null;
		}
	}
}
