/*
 * Makes a ViewCell's row Height follow a bindable HeaderHeight. The property's change callback
 * raises OnPropertyChanged("HeaderHeight"), and the override recognises that name and copies the
 * value into Height. The default of -1 is not copied, because the callback only fires when the
 * value changes.
 */
using Evrovo.Xamarin.Shared.ViewModels.Login;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    class HeaderCell : ViewCell
    {
        public static BindableProperty HeaderHeightProperty = BindableProperty.Create(propertyName: "HeaderHeight",
                                                                         returnType: typeof(double),
                                                                         declaringType: typeof(HeaderCell),
                                                                         defaultValue: (double)-1,
                                                                         propertyChanged: HeaderHeightChanged);
        /// <summary>
        /// Raising the notification here sends every change through OnPropertyChanged, which is the
        /// one place the height is applied.
        /// </summary>
        private static void HeaderHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HeaderCell)bindable).OnPropertyChanged("HeaderHeight");
        }

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only this name updates the height; other property notifications pass through to the
            // base class alone.
            if (propertyName.Equals("HeaderHeight"))
            {
                UpdateHeight();
            }
        }

        void UpdateHeight()
        {
            this.Height = HeaderHeight;
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
