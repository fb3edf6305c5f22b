/*
 * Mirrors a bindable sequence of pins into the map's own Pins collection and centres the map on
 * the first pin. A new BindablePins value reaches SetPins through the property setter or through
 * OnPropertyChanged, and the static change callback moves the CollectionChanged subscription from
 * the old collection to the new one, so later adds and removes also re-run SetPins. Each refresh
 * clears Pins, refills it in source order, zooms to a 0.1 km radius around the first pin and then
 * invokes SelectFirstPin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class ExtendedMap : Map
    {
        /// <summary>
        /// The change callback only rewires collection notifications; the pins themselves are
        /// copied by OnPropertyChanged.
        /// </summary>
        public static BindableProperty BindablePinsProperty = BindableProperty.Create(propertyName: "BindablePins", returnType: typeof(IEnumerable<Pin>), declaringType: typeof(ExtendedMap), defaultValue: null, propertyChanged: OnBindablePinsSourceChanged);

        private static void OnBindablePinsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (ExtendedMap)bindable;
            // A source that raises no collection events, such as an array, casts to null here and
            // is simply not subscribed.
            var oldCollection = oldValue as global::System.Collections.Specialized.INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= map.BindablePinsChanged;
            }
            var newCollection = newValue as global::System.Collections.Specialized.INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += map.BindablePinsChanged;
            }
        }

        public IEnumerable<Pin> BindablePins
        {
            get { return (IEnumerable<Pin>)GetValue(BindablePinsProperty); }
            set
            {
                SetValue(BindablePinsProperty, value);
                UpdateBindablePins();
            }
        }

        /// <summary>
        /// Left null by default; it is invoked after the map has moved, and only when at least one
        /// pin was added.
        /// </summary>
        public Action SelectFirstPin { get; set; }

        void UpdateBindablePins()
        {
            this.SetPins();
        }

        private void BindablePinsChanged(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SetPins();
        }

        private void SetPins()
        {
            // Every refresh rebuilds from scratch, so the collection event arguments are never
            // inspected.
            Pins.Clear();
            if (this.BindablePins != null)
            {
                foreach (var pin in this.BindablePins)
                {
                    Pins.Add(pin);
                }

                // A null or empty source leaves the map cleared but keeps the visible region where
                // it was.
                if (Pins.Count > 0)
                {
                    // FromKilometers(0.1) gives a 100 m radius around the first pin's position.
                    this.MoveToRegion(MapSpan.FromCenterAndRadius(Pins[0].Position, Distance.FromKilometers(0.1)));
                    this.SelectFirstPin?.Invoke();
                }
            }
        }

        protected override void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Bindings store values through SetValue without going through the setter, so this is
            // the path that refreshes pins for them.
            if (propertyName == "BindablePins")
            {
                UpdateBindablePins();
            }
        }
    }
}
