// Stand-in for the phone's display and touch screen: prints what the page on top shows, one line per visible element
// that shows text, and delivers a tap or typed text to an element as the platform does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Device
{
    public static class Screen
    {
        /// <summary>The modal stack's top, else the navigation and master-detail stacks' (the menu when shown).</summary>
        public static Page TopPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return null;
            return Inner(main.Navigation.ModalStack.LastOrDefault() ?? main);
        }

        static Page Inner(Page page)
        {
            switch (page)
            {
                case NavigationPage n: return n.CurrentPage == null ? n : Inner(n.CurrentPage);
                case MasterDetailPage md: return md.IsPresented ? md.Master : Inner(md.Detail);
                case FlyoutPage f: return f.IsPresented ? f.Flyout : Inner(f.Detail);
                case TabbedPage t: return t.CurrentPage == null ? t : Inner(t.CurrentPage);
                default: return page;
            }
        }

        /// <summary>Each visible element in order, with its parent's chain (for taps) and the text it shows.</summary>
        public static IEnumerable<(Element element, string text)> Visible(Element root)
        {
            if (root is VisualElement v && !v.IsVisible && !PickerDialog(v)) yield break;
            var text = TextOf(root);
            if (text != null) yield return (root, text);
            foreach (var child in Children(root))
                foreach (var item in Visible(child))
                    yield return item;
        }

        /// <summary>A date or time picker with the focus shows its dialog, also when the picker itself is hidden.</summary>
        static bool PickerDialog(VisualElement v) => (v is DatePicker || v is TimePicker) && v.IsFocused;

        static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ListView list:
                    var header = ((IListViewController)list).HeaderElement;
                    if (header != null) yield return header;
                    foreach (var cell in list.TemplatedItems) yield return cell;
                    var footer = ((IListViewController)list).FooterElement;
                    if (footer != null) yield return footer;
                    yield break;
                case ViewCell cell:
                    if (cell.View != null) yield return cell.View;
                    yield break;
                case ItemsView items:
                    foreach (var child in ItemViews(items)) yield return child;
                    yield break;
                case ContentPage page:
                    if (page.Content != null) yield return page.Content;
                    yield break;
                default:
                    foreach (var child in ((IElementController)e).LogicalChildren) yield return child;
                    yield break;
            }
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realized =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// A collection view's header, items (grouped: each group's header, then its items) and footer, as its renderer
        /// makes them: an item's view from the item template with the item as binding context, kept while the item is shown.
        /// </summary>
        static IEnumerable<Element> ItemViews(ItemsView items)
        {
            var views = Realized.GetOrCreateValue(items);
            View Realize(object key, object item, DataTemplate template)
            {
                if (views.TryGetValue(key, out var made)) return made;
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, items);
                made = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                made.BindingContext = item;
                items.AddLogicalChild(made);
                return views[key] = made;
            }
            View Attach(object o)
            {
                if (!(o is View view)) return null;
                if (view.Parent == null) items.AddLogicalChild(view);
                return view;
            }
            var structured = items as StructuredItemsView;
            if (Attach(structured?.Header) is View header) yield return header;
            if (items.ItemsSource != null)
            {
                var grouped = items as GroupableItemsView;
                foreach (var item in items.ItemsSource.Cast<object>().ToList())
                {
                    if (grouped != null && grouped.IsGrouped && item is System.Collections.IEnumerable group)
                    {
                        if (grouped.GroupHeaderTemplate != null) yield return Realize(Tuple.Create("group", item), item, grouped.GroupHeaderTemplate);
                        foreach (var inner in group.Cast<object>().ToList())
                            yield return Realize(inner, inner, items.ItemTemplate);
                    }
                    else
                        yield return Realize(item, item, items.ItemTemplate);
                }
            }
            if (Attach(structured?.Footer) is View footer) yield return footer;
        }

        /// <summary>What an element shows as text; null for elements that show none.</summary>
        public static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l: return Blank(l.FormattedText?.ToString() ?? l.Text);
                case Button b: return "[" + b.Text + "]" + (b.IsEnabled ? "" : " (not enabled)");
                case Entry en: return "<" + en.Placeholder + "> " + (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text);
                case Editor ed: return "<" + ed.Placeholder + "> " + ed.Text;
                case SearchBar s: return "<" + s.Placeholder + "> " + s.Text;
                case Switch sw: return "(" + (sw.IsToggled ? "on" : "off") + ")";
                case CheckBox c: return "(" + (c.IsChecked ? "x" : " ") + ")";
                case Picker p: return "{" + p.Title + "} " + p.SelectedItem;
                case DatePicker d: return "{date} " + d.Date.ToString("yyyy-MM-dd");
                case TimePicker t: return "{time} " + t.Time.ToString(@"hh\:mm");
                case ActivityIndicator a: return a.IsRunning ? "(busy)" : null;
                case TextCell tc: return Blank(tc.Text + " " + tc.Detail);
                case Image i: return i.Source is FileImageSource f ? "(" + f.File + ")" : null;
                case ImageButton ib: return ib.Source is FileImageSource fb ? "[(" + fb.File + ")]" : null;
                case WebView w: return Blank(PageText(w));
                case Frame swatch when swatch.Content == null && !swatch.BackgroundColor.IsDefault: return "(" + swatch.BackgroundColor.ToHex() + ")";
                default: return Blank(NativeText(e));
            }
        }

        /// <summary>The text a web view shows: its native page where a renderer made one, else its source.</summary>
        public static Func<WebView, string> WebViewText = w => w.Source is HtmlWebViewSource html ? StripTags(html.Html) : (w.Source as UrlWebViewSource)?.Url;

        static string PageText(WebView w) => WebViewText(w);

        /// <summary>What another element's native view shows as text (e.g. a web view a custom renderer made); set by the phone.</summary>
        public static Func<Element, string> NativeText = e => null;

        public static string StripTags(string html)
        {
            if (html == null) return null;
            var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", " ");
            return System.Net.WebUtility.HtmlDecode(Regex.Replace(text, @"\s+", " ")).Trim();
        }

        static string Blank(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

        /// <summary>The screen as text: the page's title, then one line per visible element that shows text.</summary>
        public static string Print()
        {
            var page = TopPage();
            if (page == null) return "(no page)";
            var lines = new List<string> { "== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) };
            lines.AddRange(Visible(page).Select(x => "  " + x.text.Replace("\n", " / ")));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The first visible element whose text or AutomationId is the given text (a button's without its brackets), else
        /// the first whose text or AutomationId contains it.
        /// </summary>
        public static Element Find(string what, Func<Element, bool> filter = null)
        {
            var page = TopPage();
            if (page == null) return null;
            var candidates = All(page).Where(e => (filter == null || filter(e)) &&
                ((TextOf(e)?.IndexOf(what, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0 ||
                 ((e as VisualElement)?.AutomationId?.IndexOf(what, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0)).ToList();
            return candidates.FirstOrDefault(e => string.Equals(TextOf(e)?.Trim('[', ']'), what, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals((e as VisualElement)?.AutomationId, what, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault();
        }

        static IEnumerable<Element> All(Element root)
        {
            if (root is VisualElement v && !v.IsVisible && !PickerDialog(v)) yield break;
            yield return root;
            foreach (var child in Children(root))
                foreach (var e in All(child))
                    yield return e;
        }

        /// <summary>The visible elements under a point (dp from the screen's top left), the topmost first.</summary>
        public static IEnumerable<VisualElement> At(Point point)
        {
            var page = TopPage();
            return page == null ? Enumerable.Empty<VisualElement>() : All(page).OfType<VisualElement>().Where(v => Bounds(v).Contains(point)).Reverse();
        }

        /// <summary>The element's bounds on the screen: its bounds moved by those of the elements it lies in, up to its page.</summary>
        public static Rectangle Bounds(VisualElement v)
        {
            var bounds = v.Bounds;
            for (var parent = v.Parent as VisualElement; parent != null && !(parent is Page); parent = parent.Parent as VisualElement)
                bounds = bounds.Offset(parent.X, parent.Y);
            return bounds;
        }

        /// <summary>Raises a tap on a gesture-aware element (MR.Gestures); set by the phone.</summary>
        public static Func<Element, bool> RaiseGestureTap = e => false;

        /// <summary>Taps the element, or the nearest element above it that takes a tap. False when none does.</summary>
        public static bool Tap(Element e)
        {
            for (var target = e; target != null; target = target.Parent)
            {
                switch (target)
                {
                    case Button b: if (!b.IsEnabled) return false; b.SendClicked(); return true;
                    case ImageButton ib: ib.SendClicked(); return true;
                    case Switch sw: sw.IsToggled = !sw.IsToggled; return true;
                    case CheckBox c: c.IsChecked = !c.IsChecked; return true;
                    case Cell cell when cell.Parent is ListView list:
                        list.NotifyRowTapped(list.TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                        return true;
                }
                if (target is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) { tap.SendTapped(view); return true; }
                }
                if (RaiseGestureTap(target)) return true;
            }
            return false;
        }

        /// <summary>The keyboard's focus on an entry or editor while it is typed into (Focused, then Unfocused).</summary>
        static void Focus(VisualElement e, bool focused) => ((IElementController)e).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        /// <summary>Types a value into an entry, editor or search bar, as the keyboard does; chooses it in a picker.</summary>
        public static bool Type(Element e, string value)
        {
            switch (e)
            {
                case Entry en: Focus(en, true); en.Text = value; en.SendCompleted(); Focus(en, false); return true;
                case Editor ed: Focus(ed, true); ed.Text = value; ed.SendCompleted(); Focus(ed, false); return true;
                case SearchBar s: s.Text = value; ((ISearchBarController)s).OnSearchButtonPressed(); return true;
                case Picker p:
                    // The picker's list: the first item whose text contains the value is chosen.
                    var index = p.Items.Select((item, i) => (item, i)).FirstOrDefault(x => x.item != null && x.item.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (index.item == null) return false;
                    p.SelectedIndex = index.i;
                    return true;
                case DatePicker d:
                    if (!DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date)) return false;
                    d.Date = date.Date;
                    if (d.IsFocused) d.Unfocus();
                    return true;
                case TimePicker t:
                    if (!TimeSpan.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var time)) return false;
                    t.Time = time;
                    if (t.IsFocused) t.Unfocus();
                    return true;
                default: return false;
            }
        }
    }
}
