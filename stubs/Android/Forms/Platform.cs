// Stand-in for the Android platform: Xamarin.Forms.Platform.Android's Platform. It shows the application's pages:
// the page on top (modal stack, else the main page) and the pages it shows in turn (a navigation page's current page,
// a flyout page's flyout and detail, a tabbed page's current page). For each of them and their views it makes the
// renderers (registered ones, else DefaultRenderer), places their native views as Forms lays the elements out on the
// screen, sends Appearing and Disappearing as pages come and go, and disposes the renderers of elements that left.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class Platform : IDisposable
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

        static readonly HashSet<string> ShownPageProperties = new HashSet<string> { "CurrentPage", "Detail", "Flyout", "Master", "IsPresented", "MainPage" };

        readonly Context _context;
        readonly Application _application;
        readonly List<IVisualElementRenderer> _renderers = new List<IVisualElementRenderer>();
        readonly HashSet<Element> _watched = new HashSet<Element>();
        List<Page> _shown = new List<Page>();
        bool _scheduled;
        bool _disposed;

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>The renderer registered for the element's type (or a base type), else a DefaultRenderer, set on the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            SetRenderer(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>The size the element's native view wants, in units.</summary>
        public static SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var renderer = GetRenderer(view);
            if (renderer == null)
                return new SizeRequest(new Size(0, 0));
            double density = global::Android.Runtime.DeviceHost.DisplayMetrics.Density;
            var request = renderer.GetDesiredSize(Pixels(widthConstraint, density), Pixels(heightConstraint, density));
            return new SizeRequest(new Size(request.Request.Width / density, request.Request.Height / density), new Size(request.Minimum.Width / density, request.Minimum.Height / density));
        }

        static int Pixels(double units, double density) => double.IsInfinity(units) || units > int.MaxValue / density ? int.MaxValue : (int)(units * density);

        public Platform(Context context, Application application)
        {
            _context = context;
            _application = application;
            Watch(application);
            application.ModalPushed += OnModalChanged;
            application.ModalPopped += OnModalChanged;
            ScheduleRefresh();
        }

        /// <summary>The pages on the screen now: the page on top first, then the pages it shows.</summary>
        public IReadOnlyList<Page> ShownPages => _shown;

        void OnModalChanged(object sender, ModalEventArgs e) => ScheduleRefresh();

        void Watch(Element element)
        {
            if (!_watched.Add(element))
                return;
            element.DescendantAdded += OnDescendantAdded;
            element.DescendantRemoved += OnTreeChanged;
            element.PropertyChanged += OnPropertyChanged;
        }

        void Unwatch(Element element)
        {
            element.DescendantAdded -= OnDescendantAdded;
            element.DescendantRemoved -= OnTreeChanged;
            element.PropertyChanged -= OnPropertyChanged;
        }

        void OnTreeChanged(object sender, ElementEventArgs e) => ScheduleRefresh();

        /// <summary>A view added to a shown view gets its renderer at once, as the platform's packager makes it.</summary>
        void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement visual && !(visual is Page) && visual.Parent is VisualElement parent && GetRenderer(parent) != null && GetRenderer(visual) == null)
                EnsureRenderers(visual, GetRenderer(parent).View as AViewGroup);
            ScheduleRefresh();
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ShownPageProperties.Contains(e.PropertyName))
                ScheduleRefresh();
        }

        /// <summary>The screen is brought up to date on the main looper, once for any number of changes.</summary>
        void ScheduleRefresh()
        {
            if (_scheduled || _disposed)
                return;
            _scheduled = true;
            Looper.MainLooper.Post(() =>
            {
                _scheduled = false;
                Refresh();
            });
        }

        Page TopPage()
        {
            var main = _application.MainPage;
            if (main == null)
                return null;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        static void AddShown(Page page, List<Page> shown)
        {
            if (page == null || shown.Contains(page))
                return;
            shown.Add(page);
            if (page is FlyoutPage flyoutPage)
            {
                AddShown(flyoutPage.Flyout, shown);
                AddShown(flyoutPage.Detail, shown);
            }
#pragma warning disable CS0618
            else if (page is MasterDetailPage masterDetailPage)
            {
                AddShown(masterDetailPage.Master, shown);
                AddShown(masterDetailPage.Detail, shown);
            }
#pragma warning restore CS0618
            else if (page is IPageContainer<Page> container)
                AddShown(container.CurrentPage, shown);
        }

        /// <summary>Brings the screen up to date now (the phone may call it; changes also schedule it).</summary>
        public void Refresh()
        {
            if (_disposed)
                return;
            var top = TopPage();
            var shown = new List<Page>();
            AddShown(top, shown);

            if (top != null)
            {
                var size = Device.Info.ScaledScreenSize;
                top.Layout(new Rectangle(0, 0, size.Width, size.Height));
            }

            foreach (var page in shown)
            {
                var parentPage = page.Parent as Page;
                var parentView = parentPage != null && shown.Contains(parentPage) ? GetRenderer(parentPage)?.View as AViewGroup : null;
                EnsureRenderers(page, parentView);
                Watch(page);
            }
            // The main page stays rendered under the modal pages (its alerts show over them).
            if (_application.MainPage != null && !shown.Contains(_application.MainPage) && GetRenderer(_application.MainPage) == null)
                _renderers.Add(CreateRendererWithContext(_application.MainPage, _context));

            foreach (var renderer in _renderers.ToList())
            {
                if (renderer.Element == null || !IsAttached(renderer.Element))
                {
                    _renderers.Remove(renderer);
                    renderer.Dispose();
                }
            }
            foreach (var element in _watched.ToList())
            {
                if (element != _application && !shown.Contains(element))
                {
                    _watched.Remove(element);
                    Unwatch(element);
                }
            }

            var gone = _shown.Where(page => !shown.Contains(page)).Reverse().ToList();
            _shown = shown;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in shown)
                page.SendAppearing();
        }

        void EnsureRenderers(VisualElement element, AViewGroup parentView)
        {
            var renderer = GetRenderer(element);
            if (renderer == null)
            {
                renderer = CreateRendererWithContext(element, _context);
                _renderers.Add(renderer);
            }
            if (parentView != null && renderer.View.Parent != parentView)
                parentView.AddView(renderer.View);
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !(child is Page))
                    EnsureRenderers(visual, renderer.View as AViewGroup);
            }
        }

        bool IsAttached(Element element)
        {
            var top = element;
            while (top.Parent != null)
                top = top.Parent;
            if (top == _application)
                return true;
            var main = _application.MainPage;
            return top == main || (main != null && main.Navigation.ModalStack.Contains(top));
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _application.ModalPushed -= OnModalChanged;
            _application.ModalPopped -= OnModalChanged;
            foreach (var element in _watched)
                Unwatch(element);
            _watched.Clear();
            foreach (var renderer in _renderers)
                renderer.Dispose();
            _renderers.Clear();
        }
    }
}
