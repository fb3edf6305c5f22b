/*
 * Shows one child view per item of a bound list inside a stack layout, creating each from
 * ItemTemplate with the item as its BindingContext. When ItemsSource is replaced, the changing
 * handler unsubscribes from the old collection, and the changed handler subscribes to the new one
 * and rebuilds every child. After that, collection change events run an incremental rebuild. It
 * reuses children bound to the same item object, appends views for new items after the existing
 * children, and removes children whose item is gone.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Evrovo.Xamarin.Shared.Controls
{
    public class RepeaterView : StackLayout
    {
        /// <summary>
        /// The default is null. With null, a replacement only clears the children and adds nothing.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IList), typeof(GridView), default(IList), BindingMode.OneWay, propertyChanged: null, propertyChanging: null, coerceValue: null);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(GridView), default(DataTemplate), BindingMode.OneWay, propertyChanged: null, propertyChanging: null, coerceValue: null);

        public RepeaterView()
        {
            PropertyChanged += RepeaterView_PropertyChanged;
            PropertyChanging += RepeaterView_PropertyChanging;
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// ItemTemplate must be set and its content must be a View. The result is used as a View
        /// with no other check.
        /// </summary>
        View BuildItem(object item)
        {
            var existingView = FindItem(item);
            if (existingView != null)
            {
                return existingView;
            }

            View view = ItemTemplate.CreateContent() as View;
            view.BindingContext = item;
            return view;
        }

        /// <summary>
        /// Matches with object ==, so items are compared by reference. Two equal but distinct items
        /// get separate views, and the first matching child wins.
        /// </summary>
        View FindItem(object item)
        {
            foreach (View child in Children)
            {
                if (child.BindingContext == item)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// With true, the children are cleared first, so every view is created fresh. With false,
        /// views already bound to a listed item are kept.
        /// </summary>
        void BuildItems(bool rebuildAllItems)
        {
            if (rebuildAllItems)
            {
                Children.Clear();
            }

            var list = ItemsSource;
            if (list != null)
            {
                var items = new List<object>();
                for (var i = 0; i < list.Count; i++)
                {
                    var current = list[i];
                    var child = BuildItem(current);
                    // A reused child is already in Children, so this check stops it from being
                    // added twice.
                    if (!Children.Contains(child))
                    {
                        Children.Add(child);
                    }
                    items.Add(current);
                }

                // The loop walks backward so RemoveAt does not shift the indexes still to be
                // visited. For children [A,B,C] and items [A,C]: at i=2 C is kept, at i=1 B is
                // removed, and at i=0 A is kept.
                for (int i = Children.Count - 1; i >= 0; i -= 1)
                {
                    if (items.Where(t => t == Children[i].BindingContext).Select(t => 1).Any() == false)
                    {
                        Children.RemoveAt(i);
                    }
                }
            }
        }

        void RepeaterView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ItemsSourceProperty.PropertyName)
            {
                var notifyCollection = ItemsSource as INotifyCollectionChanged;
                if (notifyCollection != null)
                {
                    notifyCollection.CollectionChanged += ItemsCollectionChanged;
                }
                BuildItems(true);
            }
        }

        /// <summary>
        /// This runs before the new value is stored, so ItemsSource still returns the old
        /// collection here.
        /// </summary>
        void RepeaterView_PropertyChanging(object sender, global::Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == ItemsSourceProperty.PropertyName)
            {
                var notifyCollection = ItemsSource as INotifyCollectionChanged;
                if (notifyCollection != null)
                {
                    notifyCollection.CollectionChanged -= ItemsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// The event details are ignored. Any add, remove or reset is handled by comparing the
        /// children against the whole current list.
        /// </summary>
        void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildItems(false);
        }
    }
}
