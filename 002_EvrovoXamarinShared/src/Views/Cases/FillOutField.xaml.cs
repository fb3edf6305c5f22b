/*
 * Sets up one form-field page from a dictionary of navigation values and binds it to a view model.
 * The setter stores each value in a field and then calls InitPage, which creates a
 * FillOutFieldViewModel as the binding context. It uses the form object if one was passed, and
 * otherwise the form's ID.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;

namespace Evrovo.Xamarin.Shared.Views.Cases {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FillOutField : ContentPage, FillOutFieldViewModel.IPartOfFilloutForm, INavigationParameters {
        private FillOutFieldViewModel.IFilloutFieldTranslations _translations;
        private MobileForm _form;
        private Card _card;
        private int _formID;
        private int _fieldIndex;
        private bool _continueDraft;

        /// <summary>
        /// The "Translations" and "FieldIndex" keys and one of "Form" or "FormID" must be present,
        /// because a missing key makes the indexer throw. "Card" and "ContinueDraft" are optional
        /// and keep their current values when absent.
        /// </summary>
        public Dictionary<string, object> NavigationParameters {
            set {
                _translations = (FillOutFieldViewModel.IFilloutFieldTranslations)value["Translations"];
                if (value.ContainsKey("Form")) {
                    _form = (MobileForm)value["Form"];
                } else {
                    _formID = (int)value["FormID"];
                }
                _fieldIndex = (int)value["FieldIndex"];
                if (value.ContainsKey("Card")) {
                    _card = (Card)value["Card"];
                }
                if (value.ContainsKey("ContinueDraft")) {
                    _continueDraft = (bool)value["ContinueDraft"];
                }
                // This runs last so the view model receives every value assigned above.
                InitPage();
            }
        }

        public FillOutField() {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void InitPage() {
            // A null form means only "FormID" was supplied, so the ID-based constructor is used.
            if(_form == null) {
                BindingContext = new FillOutFieldViewModel(_translations, _formID, _fieldIndex, _card, _continueDraft);
            } else {
                BindingContext = new FillOutFieldViewModel(_translations, _form, _fieldIndex, _card, _continueDraft);
            }
        }
    }
}
