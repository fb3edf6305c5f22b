/*
 * Code-behind for a compiled XAML page that wraps its constructor arguments in a view model and
 * makes it the page's binding context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.ViewModels;

namespace Evrovo.Xamarin.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalComments : ContentPage
	{
		public PersonalComments(Guid documentID, PersonalCommentsViewModel.IPersonalCommentsTranslations translations, bool showOfflineBar, Func<Page> commentPageCreator)
		{
			InitializeComponent();

			// Set after InitializeComponent, so the XAML bindings resolve against this view model.
			BindingContext = new PersonalCommentsViewModel(documentID, translations, showOfflineBar, commentPageCreator);
		}
	}
}
