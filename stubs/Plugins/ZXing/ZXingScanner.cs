// Stand-in for ZXing.Net.Mobile.Forms (package ZXing.Net.Mobile.Forms, not served): a camera scanner view and page.
// The phone's camera sees a code through ZXingScannerView.CodeSeen; the scanner that started scanning last and is
// still scanning reports it as a ZXing.Result (of the served ZXing.Net) through OnScanResult and ScanResultCommand.
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    /// <summary>
    /// These options have no settings in this stub, unlike the library's class, which carries
    /// scanning settings such as PossibleFormats and TryHarder.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, propertyChanged: OnScanningChanged);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        static readonly List<ZXingScannerView> Scanning = new List<ZXingScannerView>();

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        /// <summary>
        /// The stand-in camera needs no focusing.
        /// </summary>
        public void AutoFocus(int x, int y)
        {
        }

        /// <summary>
        /// The phone's entry point: the open camera sees a QR code with this text. Returns false when no scanner is
        /// scanning.
        /// </summary>
        public static bool CodeSeen(string text)
        {
            ZXingScannerView scanner;
            lock (Scanning)
                scanner = Scanning.Count == 0 ? null : Scanning[Scanning.Count - 1];
            if (scanner == null || !scanner.IsAnalyzing)
                return false;

            // Every code is reported as QR_CODE with no result points, whatever Options holds; the
            // library reports the format and the points it decoded.
            var result = new Result(text, System.Text.Encoding.UTF8.GetBytes(text), new ResultPoint[0], BarcodeFormat.QR_CODE);
            scanner.Result = result;
            scanner.OnScanResult?.Invoke(result);
            var command = scanner.ScanResultCommand;
            if (command != null && command.CanExecute(result))
                command.Execute(result);
            return true;
        }

        static void OnScanningChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var scanner = (ZXingScannerView)bindable;
            lock (Scanning)
            {
                Scanning.Remove(scanner);
                if ((bool)newValue)
                    Scanning.Add(scanner);
            }
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        readonly ZXingScannerView _scanner;

        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _scanner = new ZXingScannerView
            {
                Options = options ?? new MobileBarcodeScanningOptions(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _scanner.OnScanResult += result => OnScanResult?.Invoke(result);

            var grid = new Grid();
            grid.Children.Add(_scanner);
            if (customOverlay != null)
                grid.Children.Add(customOverlay);
            Content = grid;
        }

        /// <summary>
        /// The page starts with IsScanning false, and nothing here turns it on when the page
        /// appears, so its caller must set it; the library's page starts scanning when it appears.
        /// </summary>
        public bool IsScanning
        {
            get => _scanner.IsScanning;
            set => _scanner.IsScanning = value;
        }

        /// <summary>
        /// This forwards to the view's AutoFocus, which does nothing in this stub; the library asks
        /// the camera to focus on that point.
        /// </summary>
        public void AutoFocus(int x, int y) => _scanner.AutoFocus(x, y);

        /// <summary>
        /// A page that is no longer shown has no camera.
        /// </summary>
        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
