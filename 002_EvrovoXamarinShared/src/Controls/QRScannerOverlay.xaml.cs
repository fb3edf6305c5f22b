/*
 * Builds a QR scanner overlay whose top bar and hint text come from an injected translations
 * object, which stays readable through a property.
 */
using Evrovo.Xamarin.Shared.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScannerOverlay : ContentView
    {
        private IQRScannerTranslations _translations;

        public QRScannerOverlay(IQRScannerTranslations translations)
        {
            _translations = translations;
            // Must run before the lines below, because it creates _TopBar and HintLabel from the
            // XAML.
            InitializeComponent();

            // Flags combine so the top bar shows just the title and close button.
            _TopBar.VisibleElements = TopBar.Elements.Title | TopBar.Elements.CloseButton;
            _TopBar.Executor = new ViewModels.Login.TopBarExecutor();
            _TopBar.Title = _translations.QRScannerTitle;
            HintLabel.Text = _translations.HintLabel;
        }

        public IQRScannerTranslations Translations
        {
            get { return _translations; }
        }
    }
}
