/*
 * Shows a tappable icon that opens an animated popup list of options next to itself and runs the
 * chosen option's command or action. Options arrive through the MoreOptions bindable property:
 * OnPropertyChanged passes them to SetOptions, which stores them and hides the icon when there are
 * none. On tap, the lazily built popup (a styled frame holding a ListView) is placed either in the
 * nearest ancestor AbsoluteLayout, above a full-size transparent background that closes it, or
 * handed to Executor. When Executor is set, it also supplies the popup width and does the hiding.
 * Tapping a row hides the popup before the option runs.
 */
using Evrovo.Xamarin.Shared.Effects;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrovo.Xamarin.Shared.Dependencies;
using System.Runtime.CompilerServices;

namespace Evrovo.Xamarin.Shared.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreButton : ContentView
    {
        /// <summary>
        /// Each change reaches SetOptions through OnPropertyChanged, which updates the icon's
        /// visibility and the list the popup shows.
        /// </summary>
        public static BindableProperty MoreOptionsProperty = BindableProperty.Create(
            propertyName: nameof(MoreOptions),
            returnType: typeof(IEnumerable<MoreOption>),
            declaringType: typeof(MoreButton),
            defaultValue: default,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Used as the popup width only when Executor is null; otherwise Executor.GetMorePopupWidth
        /// decides.
        /// </summary>
        public static BindableProperty PopupWidthProperty = BindableProperty.Create(
            propertyName: nameof(PopupWidth),
            returnType: typeof(int),
            declaringType: typeof(MoreButton),
            defaultValue: default(int),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Set to true by the IconPadding setter; the constructor reads it before applying the
        /// default padding.
        /// </summary>
        public bool _iconPadding = false;

        /// <summary>
        /// Opacity that buttonUp restores after buttonDown dims the icon, kept in step by the
        /// IconOpacity setter.
        /// </summary>
        public double _iconOpacity = 1;

        private StackLayout _backgroundStack;
        private StackLayout _moreOptionsStack;
        private ListView _moreOptionsListView;

        /// <summary>
        /// The list last given to SetOptions; MoreOption_Tapped uses it as the popup's items and to
        /// size the popup height.
        /// </summary>
        private IEnumerable<MoreOption> _moreOptions;

        /// <summary>
        /// Built once and reused on every opening, so HidePopup must remove it from its parent
        /// before the next tap adds it again.
        /// </summary>
        private StackLayout MoreOptionsStack
        {
            get
            {
                if (_moreOptionsStack == null)
                {
                    _moreOptionsStack = new StackLayout();

                    var frame = new Frame
                    {
                        VerticalOptions = LayoutOptions.Start
                    };
                    frame.SetDynamicResource(StyleProperty, "moreOptionsFrame");
                    frame.Content = MoreOptionsListView;

                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        frame.HasShadow = false;
                    }

                    _moreOptionsStack.Children.Add(frame);
                }
                return _moreOptionsStack;
            }
        }

        /// <summary>
        /// Rows are styled through dynamic resources, and each row binds an icon to IconSource and
        /// a label to Text of a MoreOption item.
        /// </summary>
        private ListView MoreOptionsListView
        {
            get
            {
                if (_moreOptionsListView == null)
                {
                    _moreOptionsListView = new ListView();
                    _moreOptionsListView.SetDynamicResource(StyleProperty, "moreOptionsList");
                    _moreOptionsListView.HasUnevenRows = true;
                    _moreOptionsListView.SeparatorVisibility = SeparatorVisibility.None;
                    _moreOptionsListView.VerticalOptions = LayoutOptions.Start;
                    _moreOptionsListView.ItemTapped += MoreOptionsListView_ItemTapped;
                    _moreOptionsListView.Effects.Add(new NoScrollListViewEffect());

                    _moreOptionsListView.ItemTemplate = new DataTemplate(() =>
                    {
                        var cell = new ViewCell();

                        var actionStack = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal
                        };

                        actionStack.SetDynamicResource(StyleProperty, "moreOptionsStackLayout");

                        // Icon
                        var icon = new Image();
                        icon.SetBinding(Image.SourceProperty, new Binding("IconSource"));
                        icon.VerticalOptions = LayoutOptions.Center;
                        icon.SetDynamicResource(StyleProperty, "moreOptionsIcon");
                        actionStack.Children.Add(icon);

                        // Text
                        var label = new Label();
                        label.SetDynamicResource(StyleProperty, "moreOptionsText");
                        label.SetBinding(Label.TextProperty, new Binding("Text"));
                        label.VerticalOptions = LayoutOptions.Center;
                        label.LineBreakMode = LineBreakMode.TailTruncation;
                        // One line plus tail truncation keeps every row the same height, which the
                        // fixed 51-per-row popup height in MoreOption_Tapped relies on.
                        label.SetValue(MaxLinesEffect.MaxLinesProperty, 1);
                        label.Effects.Add(new MaxLinesEffect());
                        actionStack.Children.Add(label);

                        cell.View = actionStack;

                        return cell;
                    });

                    _moreOptionsListView.Footer = new StackLayout { Orientation = StackOrientation.Horizontal };
                }

                return _moreOptionsListView;
            }
        }

        /// <summary>
        /// Transparent overlay with no content whose only job is to catch taps outside the popup
        /// and close it.
        /// </summary>
        private StackLayout BackgroundStack
        {
            get
            {
                if (_backgroundStack == null)
                {
                    _backgroundStack = new StackLayout();
                    _backgroundStack.BackgroundColor = Color.Transparent;
                    AbsoluteLayout.SetLayoutFlags(_backgroundStack, AbsoluteLayoutFlags.SizeProportional);
                    // With SizeProportional, width and height 1 mean the full size of the
                    // AbsoluteLayout, while position 0,0 stays absolute, so the overlay covers the
                    // whole layout.
                    AbsoluteLayout.SetLayoutBounds(_backgroundStack, new Rectangle(0, 0, 1, 1));
                    _backgroundStack.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => HidePopup())
                    });
                }

                return _backgroundStack;
            }
        }

        public int PopupWidth
        {
            get { return (int)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        public IEnumerable<MoreOption> MoreOptions
        {
            get { return (IEnumerable<MoreOption>)GetValue(MoreOptionsProperty); }
            set { SetValue(MoreOptionsProperty, value); }
        }

        /// <summary>
        /// When set, the popup is shown, hidden and sized through this object instead of an
        /// ancestor AbsoluteLayout.
        /// </summary>
        public IMoreButtonExecutor Executor { get; set; }

        public Thickness IconPadding { get { return this.moreOptionsButton.Padding; } set { this.moreOptionsButton.Padding = value; _iconPadding = true; } }
        public double IconOpacity
        {
            get
            {
                return this.moreOptionsButton.Opacity;
            }
            set
            {
                this.moreOptionsButton.Opacity = value;
                _iconOpacity = value;
            }
        }

        /// <summary>
        /// Sets width and height together, so the icon is always square.
        /// </summary>
        public double IconSize { get { return this.moreOptionsIcon.WidthRequest; } set { this.moreOptionsIcon.WidthRequest = value; this.moreOptionsIcon.HeightRequest = value; } }
        public ImageSource IconURL { get { return moreOptionsIcon.Source; } set { this.moreOptionsIcon.Source = value; } }

        public MoreButton()
        {
            InitializeComponent();

            // Pressing dims the icon to 0.5 and releasing restores _iconOpacity, giving press
            // feedback.
            this.moreOptionsButton.Down += buttonDown;
            this.moreOptionsButton.Up += buttonUp;

            this.moreOptionsButton.Tapping += MoreOption_Tapped;
            if (!_iconPadding)
            {
                // With 10 on every side, the offsets in MoreOption_Tapped (padding minus 10) come
                // out as zero.
                this.moreOptionsButton.Padding = new Thickness(10, 10, 10, 10);
            }
        }

        public MoreButton(ITopBarExecutor executor) : this()
        {
            Executor = executor;
        }

        /// <summary>
        /// Press feedback; buttonUp undoes it.
        /// </summary>
        private void buttonDown(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).Opacity = 0.5;
        }

        private void buttonUp(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).Opacity = _iconOpacity;
        }

        /// <summary>
        /// Hides the popup first, then runs the Command if it has one and CanExecute(null) is true;
        /// only when Command is null does it fall back to Action.
        /// </summary>
        private void MoreOptionsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                HidePopup();

                var menuItem = (MoreOption)e.Item;

                if (menuItem.Command != null)
                {
                    if (menuItem.Command.CanExecute(null))
                    {
                        menuItem.Command.Execute(null);
                    }
                }
                else
                {
                    menuItem.Action.Invoke();
                }
                // Clears the selection so the row is not left highlighted the next time the popup
                // opens.
                MoreOptionsListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Without Executor, expects both stacks to sit in the AbsoluteLayout that
        /// MoreOption_Tapped added them to.
        /// </summary>
        private void HidePopup()
        {
            if (Executor == null)
            {
                ((AbsoluteLayout)MoreOptionsStack.Parent).Children.Remove(MoreOptionsStack);
                ((AbsoluteLayout)BackgroundStack.Parent).Children.Remove(BackgroundStack);
            }
            else
            {
                Executor.HidePopup();
            }
        }

        private void MoreOption_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            // Offsets are measured against the default padding of 10, so a padding of 10 gives no
            // shift.
            var iconMarginLeft = (sender as StackLayout).Padding.Right - 10;
            var iconMarginTop = (sender as StackLayout).Padding.Top - 10;
            var iconWidth = (sender as StackLayout).Width;
            var senderView = (VisualElement)(sender as StackLayout).Parent;

            var popupWidth = 0;
            if (Executor == null)
            {
                popupWidth = PopupWidth;
            }
            else
            {
                popupWidth = Executor.GetMorePopupWidth();
            }
            // Each row is counted as 51 units high; three options give 153.
            var popupHeight = _moreOptions.Count() * 51;

            MoreOptionsListView.ItemsSource = _moreOptions;

            // The location service resolves where the icon's parent sits on screen; the popup is
            // anchored to that point.
            var coordinates = DependencyFactory.GetDependency<ILocationFetcher>().GetCoordinates(senderView);
            double moreOptionsX = coordinates.X - iconMarginLeft;
            double moreOptionsY = coordinates.Y + iconMarginTop;

            MoreOptionsListView.ItemsSource = _moreOptions;

            if (Executor == null)
            {
                // Walks up the parents to the nearest AbsoluteLayout; if there is none, nothing is
                // added.
                Element parentElement = Parent;
                while (parentElement != null && !(parentElement is AbsoluteLayout))
                {
                    parentElement = parentElement.Parent;
                }

                var absoluteLayout = parentElement as AbsoluteLayout;
                if (absoluteLayout != null)
                {
                    // The background is added before the popup so the popup is drawn above it:
                    // taps on the rows reach the list, and taps anywhere else reach the background
                    // and close the popup.
                    absoluteLayout.Children.Add(BackgroundStack);
                    absoluteLayout.Children.Add(MoreOptionsStack);
                }
            }
            else
            {
                Executor.ShowPopup(MoreOptionsStack);
            }


            // Grows the popup height from 0 to popupHeight. Its right edge lines up with the icon:
            // with X 300, no offset, width 200 and iconWidth 40, the left edge is 300 - 200 + 40 =
            // 140, so the right edge is 340.
            var animation = new Animation((currentFrameHeight) =>
            {
                AbsoluteLayout.SetLayoutBounds(MoreOptionsStack, new Rectangle(moreOptionsX - popupWidth + iconWidth, moreOptionsY, popupWidth, currentFrameHeight));
            }, 0d, popupHeight);

            // Named on this view, running over 125 ms, the same time as the fade below.
            animation.Commit(this, "MoreOptionAnimation", length: 125);

            // Starts invisible and fades in while the height animation runs.
            MoreOptionsStack.Opacity = 0;
            MoreOptionsStack.IsVisible = true;
            MoreOptionsStack.FadeTo(1, 125);
        }

        /// <summary>
        /// Bindable property changes raise this with the property name, which is how a new
        /// MoreOptions value reaches SetOptions.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(MoreOptions))
            {
                SetOptions(MoreOptions);
            }
        }

        /// <summary>
        /// Can also be called directly. A null or empty list hides the icon, so the popup can't be
        /// opened with no rows.
        /// </summary>
        public void SetOptions(IEnumerable<MoreOption> options)
        {
            this._moreOptions = options;

            if (options == null || options.Count() == 0)
            {
                this.moreOptionsButton.IsVisible = false;
                return;
            }

            this.moreOptionsButton.IsVisible = true;
        }

        /// <summary>
        /// One popup row. The template binds IconSource and Text; when Command is set it takes
        /// precedence over Action.
        /// </summary>
        public class MoreOption
        {
            public string IconSource { get; set; }
            public string Text { get; set; }
            public Action Action { get; set; }
            public Command Command { get; set; }
        }
    }
}
