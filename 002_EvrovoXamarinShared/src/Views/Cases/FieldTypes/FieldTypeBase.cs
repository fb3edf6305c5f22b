/*
 * Hands a set of commands and translations to a field's view model and starts that view model's
 * initialization. Each property setter keeps its own copy and, when the binding context is a
 * FieldTypeViewModelBase, writes the same value into the matching view-model property. InitAsync
 * delegates to that view model's InitAsync. The binding context therefore has to be assigned
 * before these properties are set and before InitAsync is awaited.
 */
using System.Threading.Tasks;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Xamarin.Forms;
using static Evrovo.Xamarin.Shared.Controls.Cases.FormElement;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    public class FieldTypeBase : ContentView
    {
        #region Private Fields

        private Command _setCompactModeCommand;
        private Command _clearCompactModeCommand;
        private Command _showPopupCommand;
        private Command _setFieldValidityCommand;
        private Command _goToNextElementCommand;
		private IFormElementTranslations _translations;


        #endregion

        #region Public Properties

        public Command SetCompactModeCommand
        {
            get => _setCompactModeCommand;
            set
            {
                _setCompactModeCommand = value;
                // The value is forwarded only to the view model that is the binding context at the
                // moment of assignment; a binding context set afterwards does not receive it from
                // here.
                if (BindingContext is FieldTypeViewModelBase vm)
                {
                    vm.SetCompactModeCommand = value;
                }
            }
        }

        public Command ClearCompactModeCommand
        {
            get => _clearCompactModeCommand;
            set
            {
                _clearCompactModeCommand = value;
                if (BindingContext is FieldTypeViewModelBase vm)
                {
                    vm.ClearCompactModeCommand = value;
                }
            }
        }

        public Command ShowPopupCommand
        {
            get => _showPopupCommand;
            set
            {
                _showPopupCommand = value;
                if (BindingContext is FieldTypeViewModelBase vm)
                {
                    vm.ShowPopupCommand = value;
                }
            }
        }

        public Command SetFieldValidityCommand
        {
            get => _setFieldValidityCommand;
            set
            {
                _setFieldValidityCommand = value;
                if (BindingContext is FieldTypeViewModelBase vm)
                {
                    vm.SetFieldValidityCommand = value;
                }
            }
        }

        public Command GoToNextElementCommand
        {
            get => _goToNextElementCommand;
            set
            {
                _goToNextElementCommand = value;
                if (BindingContext is FieldTypeViewModelBase vm)
                {
                    vm.GoToNextElementCommand = value;
                }
			}
		}

		public IFormElementTranslations Translations
		{
			get => _translations;
			set
			{
				_translations = value;
				// Translations follow the same rule as the commands: set the binding context
				// first, or the view model keeps its previous translations.
				if (BindingContext is FieldTypeViewModelBase vm)
				{
					vm.Translations = value;
				}
			}
		}

		#endregion

		#region Public Fields

		public int RequiredSnackBarOffset = 0;

        #endregion

        #region Public Methods

        public async Task InitAsync()
        {
            // When the binding context is not a FieldTypeViewModelBase, nothing is initialized and
            // the returned task completes at once.
            if (BindingContext is FieldTypeViewModelBase vm)
            {
                await vm.InitAsync();
            }
        }

        #endregion
    }
}
