/*
 * Lays out one tile per ItemsSource item in a Grid, filling MaxColumns columns left to right and
 * then top to bottom, with rows of TileHeight or automatic height. Tiles come from ItemTemplate,
 * and each gets a tap recognizer that goes through an internal command to ItemTappedCommand. A new
 * ItemsSource, MaxColumns, TileHeight or TileAutoHeight rebuilds everything. PropertyChanging
 * unsubscribes the old collection and PropertyChanged subscribes the new one. Collection events
 * run a partial rebuild that keeps existing tiles, matched to items by BindingContext, moves them
 * to their new cells, and drops tiles whose item is gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class GridView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(GridView));

        public static readonly BindableProperty ItemTappedCommandProperty =
            BindableProperty.Create(nameof(ItemTappedCommand), typeof(System.Windows.Input.ICommand), typeof(GridView));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(GridView));

        /// <summary>
        /// Two columns unless set otherwise.
        /// </summary>
        public static readonly BindableProperty MaxColumnsProperty =
            BindableProperty.Create(nameof(MaxColumns), typeof(int), typeof(GridView), 2);

        /// <summary>
        /// Row height in layout units, used only while TileAutoHeight is false.
        /// </summary>
        public static readonly BindableProperty TileHeightProperty =
            BindableProperty.Create(nameof(TileHeight), typeof(float), typeof(GridView), 100f);

        public static readonly BindableProperty TileAutoHeightProperty =
            BindableProperty.Create(nameof(TileAutoHeight), typeof(bool), typeof(GridView), false);

        public GridView()
            : base()
        {
            PropertyChanged += GridView_PropertyChanged;
            PropertyChanging += GridView_PropertyChanging;
            // Tiles bind to this fixed command, so a tap reaches whatever ItemTappedCommand is set
            // at tap time, not the one present when the tile was built.
            this.ItemTapped_Internal = new Command(new Action<object>(this.OnItemTapped));
        }

        private Command ItemTapped_Internal { get; set; }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public System.Windows.Input.ICommand ItemTappedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int MaxColumns
        {
            get => (int)GetValue(MaxColumnsProperty);
            set => SetValue(MaxColumnsProperty, value);
        }

        public float TileHeight
        {
            get => (float)GetValue(TileHeightProperty);
            set => SetValue(TileHeightProperty, value);
        }

        public bool TileAutoHeight
        {
            get => (bool)GetValue(TileAutoHeightProperty);
            set => SetValue(TileAutoHeightProperty, value);
        }

        /// <summary>
        /// Each new ColumnDefinition keeps the default star width, so the columns share the width
        /// equally.
        /// </summary>
        private void BuildColumns()
        {
            this.ColumnDefinitions.Clear();
            for (var i = 0; i < MaxColumns; i++)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        private void OnItemTapped(object param)
        {
            // With no command bound, taps are ignored.
            this.ItemTappedCommand?.Execute(param);
        }

        private View BuildTile(object item)
        {
            // An existing tile is found by reference comparison of its BindingContext with the
            // item, which lets a partial rebuild keep views in place.
            var tile = this.FindTile(item);
            if (tile != null)
            {
                return tile;
            }

            // ItemTemplate must be set and must produce a View; otherwise the next line throws.
            var view = ItemTemplate.CreateContent() as View;
            view.BindingContext = item;

            var tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = this.ItemTapped_Internal,
                CommandParameter = item
            };

            view.GestureRecognizers.Add(tapGestureRecognizer);

            return view;
        }

        private View FindTile(object item)
        {
            foreach (var child in this.Children)
            {
                if (child.BindingContext == item)
                {
                    return child;
                }
            }

            return null;
        }

        private void BuildTiles(bool rebuildAllTiles)
        {
            // A full rebuild drops all rows and children, so every tile is created again from the
            // template.
            if (rebuildAllTiles)
            {
                if (this.RowDefinitions.Any())
                {
                    this.RowDefinitions.Clear();
                }

                this.BuildColumns();

                this.Children.Clear();
            }

            var source = this.ItemsSource;
            if (source != null)
            {
                // Example: 5 items over 2 columns give Math.Ceiling(2.5) = 3 rows.
                double requiredRows = Math.Ceiling((float)source.Count / (float)this.MaxColumns);

                // Rows are added or removed one at a time from the end, so rows that already exist
                // keep the height they were created with.
                while (this.RowDefinitions.Count != requiredRows)
                {
                    if (this.RowDefinitions.Count > requiredRows)
                    {
                        this.RowDefinitions.RemoveAt(this.RowDefinitions.Count - 1);
                    }
                    else
                    {
                        this.RowDefinitions.Add(new RowDefinition { Height = this.TileAutoHeight ? GridLength.Auto : this.TileHeight });
                    }
                }

                var visited = new List<object>();

                for (var itemIndex = 0; itemIndex < source.Count; itemIndex++)
                {
                    // Example: with 2 columns, item index 3 lands in column 1 of row 1.
                    var column = itemIndex % this.MaxColumns;
                    var row = (int)Math.Floor((float)itemIndex / (float)this.MaxColumns);

                    var tileView = this.BuildTile(source[itemIndex]);
                    tileView.SetValue(Grid.ColumnProperty, column);
                    tileView.SetValue(Grid.RowProperty, row);
                    // Reused tiles are already children and only need their row and column
                    // updated.
                    if (tileView.Parent != this)
                    {
                        this.Children.Add(tileView);
                    }

                    visited.Add(source[itemIndex]);
                }
                // Walking backwards keeps RemoveAt from shifting the indices still to be checked.
                for (var viewIndex = this.Children.Count - 1; viewIndex >= 0; viewIndex--)
                {
                    // Removes any tile whose bound item no longer appears in the source.
                    if (!visited.Where(t => t == this.Children[viewIndex].BindingContext).Select(t => 1).Any())
                    {
                        this.Children.RemoveAt(viewIndex);
                    }
                }
            }
        }

        private void GridView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ItemsSourceProperty.PropertyName)
            {
                // A list without collection events only refreshes when the property itself is
                // replaced.
                if (this.ItemsSource is INotifyCollectionChanged)
                {
                    (this.ItemsSource as INotifyCollectionChanged).CollectionChanged += ItemsCollectionChanged;
                }

                this.BuildTiles(true);
            }

            if (e.PropertyName ==  MaxColumnsProperty.PropertyName ||
                e.PropertyName == TileHeightProperty.PropertyName ||
                e.PropertyName == TileAutoHeightProperty.PropertyName)
            {
                BuildTiles(true);
            }
        }

        /// <summary>
        /// Runs before the new value is stored, so ItemsSource still holds the collection being
        /// replaced.
        /// </summary>
        private void GridView_PropertyChanging(object sender, global::Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == ItemsSourceProperty.PropertyName)
            {
                if (this.ItemsSource is INotifyCollectionChanged)
                {
                    (this.ItemsSource as INotifyCollectionChanged).CollectionChanged -= ItemsCollectionChanged;
                }
            }
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The false flag keeps existing tiles and rows rather than clearing them.
            BuildTiles(false);
        }
    }
}
