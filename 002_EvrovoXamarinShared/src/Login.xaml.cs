/*
 * Login page that builds its view model only once navigation parameters arrive. The write-only
 * NavigationParameters setter reads three entries from the dictionary into fields and then calls
 * InitPage, which passes them to a new LoginViewModel set as the BindingContext.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Login;

namespace Evrovo.Xamarin.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// Página de Login.
    /// </summary>
    public partial class Login : ContentPage, INavigationParameters
    {
        private ILoginTranslations _translations;
        private ILoginExecutor _executor;
        private string _backgroundImage;

        #region INavigationParameters implementation
        /// <summary>
        /// Implementa los parámetros de navegación.
        /// </summary>
        public Dictionary<string, object> NavigationParameters
        {
            set
            {
                // The indexer throws KeyNotFoundException when a key is absent, and the casts
                // throw InvalidCastException when a value has another type.
                _translations = (ILoginTranslations)value["Translations"];
                _executor = (ILoginExecutor)value["Executor"];
                _backgroundImage = (string)value["BackgroundImage"];
                // Runs after all three fields are assigned because the view model takes them in
                // its constructor. Each assignment replaces the BindingContext with a fresh view
                // model.
                InitPage();
            }
        }
        #endregion
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        public Login()
        {
            // No BindingContext is set here, so bindings have no source until NavigationParameters
            // is assigned.
            InitializeComponent();
        }
        private void InitPage()
        {
            BindingContext = new LoginViewModel(_translations, _executor, _backgroundImage);
        }
    }
}
