/*
 * Shows or hides the attached view depending on whether its page is currently wider than tall. The
 * page is looked up on attach and again whenever the view's Parent changes, and the page's
 * SizeChanged event re-evaluates visibility. Until a page is found, any other property change on
 * the view retries the lookup. Detaching removes the size handler from the recorded page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Evrovo.Xamarin.Shared.Behaviors
{
    public class OrientationVisibilityBehavior : InheritBindingBehavior<View>
    {
        /// <summary>
        /// Flags can combine: All equals Portrait | Landscape. None hides the view in either
        /// orientation once a page is known.
        /// </summary>
        [Flags]
        public enum OrientationVisibilities { None = 0, Portrait = 1, Landscape = 2, All = 3 };


        public static BindableProperty VisibleOrientationsProperty = BindableProperty.Create("VisibleOrientations", typeof(OrientationVisibilities), typeof(OrientationVisibilityBehavior), OrientationVisibilities.All, BindingMode.OneWay);



        public OrientationVisibilities VisibleOrientations { get => (OrientationVisibilities)_view.GetValue(VisibleOrientationsProperty); }

        View _view;
        Page _containingPage;

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);

            _view.PropertyChanged -= ViewPropertyChanged;
            _view = null;

            if (_containingPage != null)
                _containingPage.SizeChanged -= OnPageSizeChanged;
        }


        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            _view = bindable as View;
            _view.PropertyChanged += ViewPropertyChanged;

            UpdateParent();
            UpdateVisibility();
        }

        private void OnPageSizeChanged(object sender, EventArgs e)
        {
            UpdateVisibility(); // this will change the visibility of the control if it is visible on the current orientation or not
        }

        void UpdateVisibility()
        {
            if (_containingPage != null)
            {
                // A width equal to the height counts as portrait. For example, with
                // VisibleOrientations = Portrait and an 800 by 400 page, the landscape branch
                // checks for the Landscape flag, which is absent, so the view is hidden.
                if (_containingPage.Width > _containingPage.Height) // Landscape
                    _view.IsVisible = VisibleOrientations.HasFlag(OrientationVisibilities.Landscape);
                else
                    _view.IsVisible = VisibleOrientations.HasFlag(OrientationVisibilities.Portrait);
            }
        }

        void UpdateParent()
        {
            // Unsubscribing from the old page first keeps a page the view has left from changing
            // its visibility.
            if (_containingPage != null)
                _containingPage.SizeChanged -= OnPageSizeChanged;

            _containingPage = _view.GetCurrentPage();

            if (_containingPage != null)
                _containingPage.SizeChanged += OnPageSizeChanged;
        }


        private void ViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VisibleOrientations")
                UpdateVisibility();
            else if (e.PropertyName == "Parent")
                UpdateParent();
            else if (_containingPage == null)
                UpdateParent(); // if the _containingPage is null we want to attempt it again
        }
    }
}
