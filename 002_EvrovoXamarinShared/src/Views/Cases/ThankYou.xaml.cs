/*
 * Shows the closing page after a form is submitted; navigation passes the form, the save result
 * and the translations through a write-only dictionary, and its setter builds the view model bound
 * to the page.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.DTO.Response; 
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static Evrovo.Xamarin.Shared.ViewModels.Cases.FillOutFieldViewModel;
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases; 

namespace Evrovo.Xamarin.Shared.Views.Cases
{
    /// <summary>
    /// Final page of the fillout process after form is submitted.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThankYou : ContentPage, IPartOfFilloutForm, INavigationParameters
    {
        private MobileForm _form;
        private NewCaseResult _newCaseResult;
        private ThankYouViewModel.IThankYouTranslations _translations;

        public Dictionary<string, object> NavigationParameters
        {
            set
            {
                // All three keys must be present, or the dictionary indexer throws
                // KeyNotFoundException; a value of the wrong type fails its cast.
                _form = (MobileForm)value["Form"];
                _newCaseResult = (NewCaseResult)value["CaseSaveResult"];
                _translations = (ThankYouViewModel.IThankYouTranslations)value["Translations"];
                // Runs only after all three fields are stored, so the view model receives every
                // value.
                InitPage();
            }
        }

        /// <summary>
        /// Constructor of Page
        /// </summary>
        public ThankYou()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void InitPage()
        {
            // Each assignment of the navigation parameters replaces the binding context with a new
            // view model.
            BindingContext = new ThankYouViewModel(_form, _newCaseResult, _translations);
        }
    }
}
