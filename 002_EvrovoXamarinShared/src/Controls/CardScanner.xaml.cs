/*
 * Wraps a card-scanning view model in a reusable view: bindable properties set by the hosting page
 * are forwarded into a CardScannerViewModel, and the view model's Mode and ConfirmCommand are
 * pushed back out through TwoWay and OneWayToSource bindings. The constructor builds the view
 * model and makes it the binding context of the XAML content, and OnPropertyChanged relays each
 * later property change to it. When the view gets a parent, SetParent finds the containing page
 * and ties its Appearing and Disappearing events to the view model's commands. If the page cannot
 * be reached yet, SetParent waits on the root element instead. Size changes and the view model's
 * SearchCardEnabled flag both resize the NFC image.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using static Evrovo.Xamarin.Shared.Controls.CardScannerViewModel;

namespace Evrovo.Xamarin.Shared.Controls
{
    public partial class CardScanner : ContentView
    {                
        /// <summary>
        /// OneWay: the hosting page supplies the translations, and OnPropertyChanged hands them to
        /// the view model.
        /// </summary>
        public static BindableProperty TranslationsProperty = BindableProperty.Create(nameof(Translations),
                                                        typeof(CardScannerViewModel.ICardScannerTranslations),
                                                        typeof(CardScanner),
                                                        default(CardScannerViewModel.ICardScannerTranslations),
                                                        defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// TwoWay, so the page can set a starting mode and also see any mode the view model
        /// switches to; OnViewModelPropertyChanged writes the view model's Mode back here.
        /// </summary>
        public static BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode),
                                                typeof(CardScannerViewModel.ScanAndLocationFieldMode),
                                                typeof(CardScanner),
                                                defaultValue: CardScannerViewModel.ScanAndLocationFieldMode.None,
                                                defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty ScannerEnabledProperty = BindableProperty.Create(nameof(ScannerEnabled),
                                                typeof(bool),
                                                typeof(CardScanner),
                                                defaultValue: true,
                                                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource: the control creates this command in its constructor and the binding
        /// pushes it out to the page, which can execute it with a QR string to feed a code into the
        /// scanner.
        /// </summary>
        public static BindableProperty ProcessQRCodeCommandProperty = BindableProperty.Create(nameof(ProcessQRCodeCommand),
                                                typeof(Command),
                                                typeof(CardScanner),
                                                default(Command),
                                                BindingMode.OneWayToSource);

        public static BindableProperty CardFileIDProperty = BindableProperty.Create(nameof(CardFileID),
                                               typeof(int),
                                               typeof(int),
                                               defaultValue: 0,
                                               defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty CardFileProperty = BindableProperty.Create(nameof(CardFile),
                                                     typeof(CardFile),
                                                     typeof(CardFile),
                                                     default(CardFile),
                                                     defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty MultiSelectProperty = BindableProperty.Create(nameof(MultiSelect),
                                                           typeof(bool),
                                                           typeof(bool),
                                                           defaultValue: false,
                                                           defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty AutoResetInvalidNFCProperty = BindableProperty.Create(nameof(AutoResetInvalidNFC),
                                                     typeof(bool),
                                                     typeof(bool),
                                                     defaultValue: false,
                                                     defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Callback the view model receives through OnPropertyChanged; when it is invoked is
        /// decided by the view model.
        /// </summary>
        public static BindableProperty CardsSelectedProperty = BindableProperty.Create(nameof(CardsSelected),
                                                     typeof(CardsSelectedDelegate),
                                                     typeof(CardScanner),
                                                     default(CardsSelectedDelegate),
                                                     defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// OneWayToSource: the view model's confirm command is exposed to the page, and it is
        /// replaced here whenever the view model raises a change for ConfirmCommand.
        /// </summary>
        public static BindableProperty ConfirmCommandProperty = BindableProperty.Create(nameof(ConfirmCommand),
                                                     typeof(Command),
                                                     typeof(CardScanner),
                                                     default(Command),
                                                     defaultBindingMode: BindingMode.OneWayToSource);

        /// <summary>
        /// Defaults to an empty array, so readers get no IDs rather than null unless a page binds
        /// null.
        /// </summary>
        public static BindableProperty ExcludeCardIDsProperty = BindableProperty.Create(nameof(ExcludeCardIDs),
                                                     typeof(int[]),
                                                     typeof(CardScanner),
                                                     defaultValue: new int[] { },
                                                     defaultBindingMode: BindingMode.OneWay);
        
        public static BindableProperty CanGoToCardInfoProperty = BindableProperty.Create(nameof(CanGoToCardInfo),
                                                             typeof(bool),
                                                             typeof(CardScanner),
                                                             defaultValue: false,
                                                             defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to true; it is copied to the view model in the constructor and again on each
        /// later change.
        /// </summary>
        public static BindableProperty RequestPermissionsProperty = BindableProperty.Create(nameof(RequestPermissions),
                                                     typeof(bool),
                                                     typeof(CardScanner),
                                                     defaultValue: true,
                                                     defaultBindingMode: BindingMode.OneWay);

 

        public Command ProcessQRCodeCommand
        {
            get { return (Command)GetValue(ProcessQRCodeCommandProperty); }
            set { SetValue(ProcessQRCodeCommandProperty, value); }
        }

        public Command ConfirmCommand
        {
            get { return (Command)GetValue(ConfirmCommandProperty); }
            set { SetValue(ConfirmCommandProperty, value); }
        }

        public CardsSelectedDelegate CardsSelected
        {
            get { return (CardsSelectedDelegate)GetValue(CardsSelectedProperty); }
            set { SetValue(CardsSelectedProperty, value); }
        }

        public bool AutoResetInvalidNFC
        {
            get { return (bool)GetValue(AutoResetInvalidNFCProperty); }
            set { SetValue(AutoResetInvalidNFCProperty, value); }
        }

        public bool CanGoToCardInfo
        {
            get { return (bool)GetValue(CanGoToCardInfoProperty); }
            set { SetValue(CanGoToCardInfoProperty, value); }
        }

        public bool RequestPermissions
        {
            get { return (bool)GetValue(RequestPermissionsProperty); }
            set { SetValue(RequestPermissionsProperty, value); }
        }

        public int[] ExcludeCardIDs
        {
            get { return (int[])GetValue(ExcludeCardIDsProperty); }
            set { SetValue(ExcludeCardIDsProperty, value); }
        }

        public int CardFileID
        {
            get { return (int)GetValue(CardFileIDProperty); }
            set { SetValue(CardFileIDProperty, value); }
        }

        public CardFile CardFile
        {
            get { return (CardFile)GetValue(CardFileProperty); }
            set { SetValue(CardFileProperty, value); }
        }

        public bool MultiSelect
        {
            get { return (bool)GetValue(MultiSelectProperty); }
            set { SetValue(MultiSelectProperty, value); }
        }


        public ScanAndLocationFieldMode Mode
        {
            get { return (ScanAndLocationFieldMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value);
            }
        }

        public ICardScannerTranslations Translations
        {
            get { return (ICardScannerTranslations)GetValue(TranslationsProperty); }
            set { SetValue(TranslationsProperty, value); }
        }

        public bool ScannerEnabled
        {
            get { return (bool)GetValue(ScannerEnabledProperty); }
            set { SetValue(ScannerEnabledProperty, value); }
        }

        /// <summary>
        /// Created once in the constructor and never replaced; every forwarding step below goes
        /// through it.
        /// </summary>
        private CardScannerViewModel _viewModel;
        /// <summary>
        /// Page whose Appearing and Disappearing events are currently subscribed, kept so SetParent
        /// can unsubscribe before subscribing to a new page.
        /// </summary>
        private Page _page;
        /// <summary>
        /// Topmost element found while no page was reachable; a change to its Parent triggers
        /// another SetParent attempt.
        /// </summary>
        private Element _parentView;

        public CardScanner()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Only the inner Content gets the view model as its binding context, so the control
            // itself keeps the binding context inherited from the page, and its own bindable
            // properties still bind against the page.
            Content.BindingContext = _viewModel = new CardScannerViewModel(this);//this assigns all the proper binding context

            // Wraps the view model's async QR handler; the parameter is cast to string, so callers
            // must pass a string or null.
            ProcessQRCodeCommand = new Command(async data => await _viewModel.ProcessQRCodeAsync((string)data));             
            ConfirmCommand = _viewModel.ConfirmCommand; 

            // At this point both properties still hold their defaults (false and true), because
            // bound values are applied only after construction; later values reach the view model
            // through OnPropertyChanged.
            _viewModel.CanGoToCardInfo = CanGoToCardInfo;
            // From here on, changes the view model raises are mirrored back onto this control.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            _viewModel.RequestPermissions = RequestPermissions;
        }

        void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(CardScannerViewModel.Mode))
            {
                // Writing Mode here raises this control's ModeProperty change, which the TwoWay
                // binding carries back to the page.
                Mode = _viewModel.Mode;
            }            
            if(e.PropertyName == nameof(CardScannerViewModel.ConfirmCommand))
            {               
                ConfirmCommand = _viewModel.ConfirmCommand;
            }
            // Toggling search changes the margin that UpdateNfcImageSize uses, so the NFC image is
            // resized at the current size.
            if(e.PropertyName == nameof(CardScannerViewModel.SearchCardEnabled))
            {          
                UpdateNfcImageSize(Width, Height);
            }
        }

        /// <summary>
        /// Runs whenever Parent changes, and again when the root element later gets a parent of its
        /// own.
        /// </summary>
        private void SetParent()
        {
            // With no parent there is nothing to attach to, and any earlier page subscription is
            // left in place.
            if (Parent == null)
            {
                return;
            }

            // Removing the old handlers first keeps a reparented control from running the view
            // model's commands twice for one appearance.
            if (_page != null)
            {
                _page.Appearing -= PageAppearing;
                _page.Disappearing -= PageDisappearing;
            }

            // if the view is contained in a viewcell within a listview/tableview, it is easier to fire appearing/disapppearing from parent
            _page = this.GetCurrentPage();
            if (_page != null)
            {
                _page.Appearing += PageAppearing;
                _page.Disappearing += PageDisappearing;
            }
            else
            {
                // pages will not appear surface unless it is attached to the hierarchy, which means that it won't be accessible
                // by getCurrentPage until its higher up enough so watch for a property changed event where parent is getting set
                // then it will show up and safely run the code
                _parentView = Parent;
                // Walks up to the topmost element, because only a change to that element's Parent
                // signals that the tree has been attached further up.
                while (_parentView.Parent != null)
                {
                    _parentView = _parentView.Parent;
                }

                _parentView.PropertyChanged += ParentViewPropertyChanged;
            }
        }

        void ParentViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parent))
            {
                // Unsubscribing before retrying keeps one subscription per attempt; SetParent
                // subscribes again on the new root if the page is still not found.
                _parentView.PropertyChanged -= ParentViewPropertyChanged;
                SetParent();
            }
        }

        void PageAppearing(object sender, EventArgs e)
        {
            // Page lifecycle events drive the view model's AppearingCommand and
            // DisappearingCommand, each executed with a null parameter.
            _viewModel.AppearingCommand.Execute(null);
        }

        void PageDisappearing(object sender, EventArgs e)
        {
            _viewModel.DisappearingCommand.Execute(null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // UpdateNfcImageSize tolerates a null view model through its own null checks.
            UpdateNfcImageSize(width, height);
        }

        /// <summary>
        /// Sizes the NFC image only when NFC codes are in use; otherwise the image's size requests
        /// are left unchanged. The width is the view width less 60. When QR, GPS or BLE is also in
        /// use, the height subtracts 200 in landscape or 300 in portrait, then adds a 60 margin
        /// unless search is enabled. With NFC alone it subtracts 100 or 200 and adds no margin.
        /// Example: a 400 by 800 portrait view with NFC and QR and search off gives width 340 and
        /// height 800 - 300 + 60 = 560, or 500 with search on.
        /// </summary>
        private void UpdateNfcImageSize( double width, double height)
        {
            var locationAndScanInfo = _viewModel?.LocationAndScanFieldInfo;

            int margin = 60;
            if (_viewModel != null && _viewModel.SearchCardEnabled)
            {
                margin = 0;
            }

            if (locationAndScanInfo != null && locationAndScanInfo.nfc_codes_in_use)
            {
                nfcImage.WidthRequest = width - 60;
                if (locationAndScanInfo.qr_codes_in_use || locationAndScanInfo.gps_locations_in_use || locationAndScanInfo.bluetooth_low_energy_beacon_codes_in_use)
                {
                    // A width equal to the height counts as portrait.
                    if (width > height)
                    {
                        nfcImage.HeightRequest = height - 200 + margin;
                    }
                    else
                    {
                        nfcImage.HeightRequest = height - 300 + margin;
                    }
                }
                else
                {
                    if (width > height)
                    {
                        nfcImage.HeightRequest = height - 100;
                    }
                    else
                    {
                        nfcImage.HeightRequest = height - 200;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards bindable property changes to the view model by name, and a Parent change
        /// restarts page discovery. Mode, ConfirmCommand and ProcessQRCodeCommand are not forwarded
        /// to the view model.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The base call comes first, so PropertyChanged listeners and bindings see the change
            // before the view model is updated.
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Translations))
            {
                _viewModel.Translations = Translations;
            }

            if(propertyName == nameof(CardFileID))
            {
                _viewModel.CardFileID = CardFileID;
            }

            if(propertyName == nameof(CardFile))
            {
                _viewModel.CardFile = CardFile;
            }

            if(propertyName == nameof(MultiSelect))
            {
                _viewModel.MultiSelect = MultiSelect;
            }

            if(propertyName == nameof(CardsSelected))
            {
                _viewModel.CardsSelected = CardsSelected;
            }

            if(propertyName == nameof(Parent))
            {
                SetParent();
            }

            if(propertyName == nameof(AutoResetInvalidNFC))
            {
                _viewModel.AutoResetInvalidNFC = AutoResetInvalidNFC;
            }            

            if(propertyName == nameof(ScannerEnabled))
            {
                _viewModel.ScannerEnabled = ScannerEnabled;
            }

            if(propertyName == nameof(ExcludeCardIDs))
            {
                _viewModel.ExcludeCardIDs = ExcludeCardIDs;
            }

            if(propertyName == nameof(CanGoToCardInfo))
            {
                _viewModel.CanGoToCardInfo = CanGoToCardInfo;
            }

            if(propertyName == nameof(RequestPermissions))
            {
                _viewModel.RequestPermissions = RequestPermissions;
            }
        }

        /// <summary>
        /// The sender must be a ListView, or the cast throws.
        /// </summary>
        private void ItemSelected(object sender, EventArgs e)
        {
            var listView = (ListView)sender;
            listView.SelectedItem = null;//deselect right away so we dont display a selected gray bar behind the item
        }
    }
}
