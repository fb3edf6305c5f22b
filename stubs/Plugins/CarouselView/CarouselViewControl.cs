// Stand-in for CarouselView.FormsPlugin.Abstractions.CarouselViewControl (package CarouselView.FormsPlugin, not served):
// shows one item of ItemsSource at a time, made from ItemTemplate, the one at Position (again when the source's items
// change); ScrollTo moves to another.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: OnShownItemChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: OnShownItemChanged);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: OnShownItemChanged);
        /// <summary>
        /// Orientation, IsSwipeEnabled, ShowArrows and ShowIndicators are only stored in this stub
        /// and change nothing that is shown, unlike the plugin, which lays out and swipes items
        /// along the orientation, can turn swiping off, and draws arrows and page indicators.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselViewControl), true);
        public static readonly BindableProperty ShowArrowsProperty = BindableProperty.Create(nameof(ShowArrows), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public CarouselViewOrientation Orientation
        {
            get => (CarouselViewOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        public bool ShowArrows
        {
            get => (bool)GetValue(ShowArrowsProperty);
            set => SetValue(ShowArrowsProperty, value);
        }

        public bool ShowIndicators
        {
            get => (bool)GetValue(ShowIndicatorsProperty);
            set => SetValue(ShowIndicatorsProperty, value);
        }

        public Task ScrollTo(int index, bool animate = true)
        {
            Position = index;
            return Task.CompletedTask;
        }

        static void OnShownItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            if (oldValue is INotifyCollectionChanged oldItems && oldValue == carousel._observed)
                oldItems.CollectionChanged -= carousel.OnItemsChanged;
            if (carousel.ItemsSource is INotifyCollectionChanged items && items != carousel._observed)
            {
                items.CollectionChanged += carousel.OnItemsChanged;
                carousel._observed = items;
            }
            carousel.ShowItem();
        }

        INotifyCollectionChanged _observed;
        object _shown;

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowItem();

        void ShowItem()
        {
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || ItemTemplate == null || Position < 0 || Position >= items.Count)
            {
                Content = null;
                _shown = null;
                return;
            }

            var item = items[Position];
            if (Content != null && ReferenceEquals(item, _shown))
                return;
            _shown = item;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            Content = view;
        }
    }
}
