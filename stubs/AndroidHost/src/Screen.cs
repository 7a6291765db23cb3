// What the phone's screen shows, as text: the shown pages and popups with their visible elements,
// and the user's touches on them (tap, type, select). Runs on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ListPopupWindow = Android.Widget.ListPopupWindow;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Screen
    {
        /// <summary>A visible element on screen with the text it shows (null when it shows none).</summary>
        private sealed class Item
        {
            public Element Element;
            public string Text;
            public string Line;
            public int Depth;
            public bool StartsItem;
        }

        private static Platform Platform => Platform.Current ?? throw new InvalidOperationException("No activity is showing the app.");

        public static string Print()
        {
            var lines = new List<string>();
            foreach (var root in Platform.ScreenPages)
            {
                var shown = Platform.ShownPages(root).ToList();
                var page = shown.Last(p => !InMenu(p));
                var title = string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ";
                lines.Add(root is PopupPage ? $"-- popup {title}({TypeName(page)})" : $"== {title}({TypeName(page)})");
                foreach (var toolbarItem in shown.SelectMany(p => p.ToolbarItems))
                    lines.Add($"[toolbar: {toolbarItem.Text}]");
                if (shown.OfType<MasterDetailPage>().Any(m => m.Master != null && !m.IsPresented))
                    lines.Add("[menu]");
                foreach (var shownPage in shown)
                {
                    if (InMenu(shownPage) && !(shownPage is IPageContainer<Page>))
                        lines.Add($"-- menu {shownPage.Title} ({TypeName(shownPage)})");
                    lines.AddRange(Visible(shownPage).Where(i => i.Line != null).Select(i => i.StartsItem
                        ? new string(' ', 2 * (i.Depth - 1)) + "- " + i.Line : new string(' ', 2 * i.Depth) + i.Line));
                }
            }
            if (Platform.Focused is Picker picker)
                lines.AddRange(new[] { $"-- picker dialog '{picker.Title}'" }.Concat(picker.Items.Select(i => "- " + i)));
            if (ListPopupWindow.Showing is ListPopupWindow list)
                lines.AddRange(new[] { "-- list popup" }.Concat(list.Rows.Select(r => "- " + RowText(r) + (r.Enabled ? "" : " (disabled)"))));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>The page's type, or the view's that a plain content page was made to show.</summary>
        private static string TypeName(Page page) =>
            page.GetType() == typeof(ContentPage) && ((ContentPage)page).Content is View view ? view.GetType().Name : page.GetType().Name;

        /// <summary>True for a master-detail page's master (the menu drawer) and the pages in it.</summary>
        private static bool InMenu(Element page) =>
            page?.Parent != null && (page.Parent is MasterDetailPage drawer && drawer.Master == page || InMenu(page.Parent));

        /// <summary>The visible elements under a page in screen order (pages shown inside it excluded), list items marked.</summary>
        private static IEnumerable<Item> Visible(Page page)
        {
            var result = new List<Item>();
            string lastLabel = null;
            var itemStarts = false;
            void Walk(Element element, int depth, bool listItem)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return;
                if (element is Page && element != page)
                    return;

                var (text, line) = Describe(element, lastLabel);
                if (element is Label)
                    lastLabel = text ?? lastLabel;
                if (listItem)
                {
                    // A list item's lines sit one step in; its first line carries the item's mark.
                    depth++;
                    itemStarts = true;
                }
                var item = new Item { Element = element, Text = text, Line = line, Depth = depth, StartsItem = line != null && itemStarts };
                itemStarts &= line == null;
                result.Add(item);
                var isList = element is ListView || element is ItemsView || BindableLayout.GetItemsSource(element) != null;
                foreach (var child in Platform.Children(element))
                    Walk(child, line == null ? depth : depth + 1, isList && !(child is Cell c && IsGroupHeader(c)));
                if (isList)
                    itemStarts = false;
            }
            Walk(page, 0, false);
            return result;
        }

        private static bool IsGroupHeader(Cell cell) => cell.Parent is ListView list && list.IsGroupingEnabled && cell.BindingContext is System.Collections.IEnumerable;

        /// <summary>The text an element shows and its line on screen; a control without placeholder or automation id is named by the label before it.</summary>
        private static (string Text, string Line) Describe(Element element, string labelBefore = null)
        {
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    return string.IsNullOrEmpty(labelText) ? (null, null) : (labelText, labelText);
                case Button button:
                    return (button.Text, $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"));
                case ImageButton imageButton:
                    return (SourceName(imageButton) ?? imageButton.AutomationId, $"[image {SourceName(imageButton) ?? imageButton.AutomationId}]");
                case Entry entry:
                    var entryName = string.IsNullOrEmpty(entry.Placeholder) ? Name(entry, labelBefore) : entry.Placeholder;
                    return (entryName, $"entry '{entryName}': {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{(entry.IsFocused ? " (focused)" : "")}");
                case Editor editor:
                    var editorName = string.IsNullOrEmpty(editor.Placeholder) ? Name(editor, labelBefore) : editor.Placeholder;
                    return (editorName, $"editor '{editorName}': {editor.Text}");
                case SearchBar searchBar:
                    return (searchBar.Placeholder, $"search '{searchBar.Placeholder}': {searchBar.Text}");
                case Switch toggle:
                    var switchName = Name(toggle, labelBefore);
                    return (switchName, $"switch '{switchName}': {(toggle.IsToggled ? "on" : "off")}");
                case RadioButton radio:
                    return (radio.Content?.ToString(), $"radio '{radio.Content}': {(radio.IsChecked ? "on" : "off")}");
                case CheckBox checkBox:
                    var checkBoxName = Name(checkBox, labelBefore);
                    return (checkBoxName, $"checkbox '{checkBoxName}': {(checkBox.IsChecked ? "checked" : "unchecked")}");
                case Picker picker:
                    return (picker.Title, $"picker '{picker.Title}': {picker.SelectedItem} (items: {string.Join(" | ", picker.Items)})");
                case Slider slider:
                    var sliderName = Name(slider, labelBefore);
                    return (sliderName, $"slider '{sliderName}': {slider.Value} ({slider.Minimum}..{slider.Maximum})" + (Enabled(slider) ? "" : " (disabled)"));
                case ProgressBar progressBar:
                    return (null, $"progress: {progressBar.Progress:P0}");
                case ActivityIndicator indicator:
                    return (null, indicator.IsRunning ? "(busy)" : null);
                case View view when view.GetType().BaseType == typeof(View) && view.GetType().GetProperty("ItemsSource") != null:
                    // A drop-down: the app's renderer opens its list popup when it is tapped.
                    var selected = view.GetType().GetProperty("SelectedItem")?.GetValue(view)?.ToString();
                    var choices = ((System.Collections.IEnumerable)view.GetType().GetProperty("ItemsSource").GetValue(view))?.Cast<object>() ?? new object[0];
                    return (selected ?? view.AutomationId, $"dropdown: {selected} (items: {string.Join(" | ", choices)})");
                case TextCell textCell:
                    return (textCell.Text, string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : $"{textCell.Text} ({textCell.Detail})");
                case View view when SourceName(view) is string source:
                    return (source, $"(image {source})");
                case View view when view.GetType().GetMethod("SaveSnapshot") != null:
                    return (view.AutomationId, $"(canvas {view.AutomationId ?? view.GetType().Name} {view.Width:0}x{view.Height:0})");
                default:
                    return (element.AutomationId, null);
            }
        }

        /// <summary>A control's name: its automation id, else the label before it.</summary>
        private static string Name(View control, string labelBefore) =>
            string.IsNullOrEmpty(control.AutomationId) ? labelBefore : control.AutomationId;

        /// <summary>The name of the image a view shows (its Source's file name without folder and extension), so icons can be tapped.</summary>
        private static string SourceName(View view)
        {
            var source = view.GetType().GetProperty("Source")?.GetValue(view);
            var path = source as string ?? (source as FileImageSource)?.File ?? source?.GetType().GetProperty("Uri")?.GetValue(source)?.ToString();
            if (string.IsNullOrEmpty(path))
                return null;
            var name = Path.GetFileNameWithoutExtension(path);
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        /// <summary>The elements showing the text (or with it as automation id), top popup first; those showing part of it after.</summary>
        private static List<Item> Find(string text, Func<Item, bool> candidate)
        {
            var items = Platform.ScreenPages.Reverse().SelectMany(Platform.ShownPages).SelectMany(Visible).Where(candidate).ToList();
            return items.Where(i => string.Equals(i.Text?.Trim(), text, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(i.Element.AutomationId, text, StringComparison.OrdinalIgnoreCase))
                .Concat(items.Where(i => i.Text?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).Distinct().ToList();
        }

        /// <summary>The user taps what shows the text: a button, a toolbar item, a switch, or the nearest tappable element around it.</summary>
        public static string Tap(string text)
        {
            var toolbarItem = Platform.ScreenPages.SelectMany(Platform.ShownPages).SelectMany(p => p.ToolbarItems)
                .FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase));
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return null;
            }

            // "<text> #n": the n-th element showing exactly the text (several controls may show the same).
            var at = text.LastIndexOf(" #", StringComparison.Ordinal);
            var nth = at > 0 && int.TryParse(text.Substring(at + 2), out var n) ? n : 0;
            text = nth > 0 ? text.Substring(0, at) : text;
            var items = Find(text, i => i.Text != null);
            if (nth > 0)
                items = items.Where(i => string.Equals(i.Text?.Trim(), text, StringComparison.OrdinalIgnoreCase)).Skip(nth - 1).Take(1).ToList();
            var drawer = Platform.ScreenPages.SelectMany(Platform.ShownPages).OfType<MasterDetailPage>().FirstOrDefault(m => m.Master != null && !m.IsPresented);
            if (items.Count == 0 && drawer != null && string.Equals(text, "menu", StringComparison.OrdinalIgnoreCase))
            {
                // The drawer toggle (or a swipe from the edge) opens the master page.
                drawer.IsPresented = true;
                return null;
            }
            if (items.Count == 0)
                return $"nothing shows '{text}'";

            // A label that does not react may name the switch or checkbox after it.
            var failures = items.Select(i => TapElement(i.Element)).TakeWhile(failure => failure != null).ToList();
            return failures.Count < items.Count ? null : failures[0];
        }

        private static string TapElement(Element target)
        {
            switch (target)
            {
                case Button button:
                    if (!button.IsEnabled)
                        return $"[{button.Text}] is disabled";
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendReleased();
                    ((IButtonController)button).SendClicked();
                    return null;
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendPressed();
                    ((IButtonController)imageButton).SendReleased();
                    ((IButtonController)imageButton).SendClicked();
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    return null;
                case InputView _:
                case Picker _:
                    ((View)target).Focus();
                    return null;
            }

            for (var element = target; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                    return $"{element.GetType().Name} is disabled";
                if (element is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped(view);
                        return null;
                    }
                    if (TouchEffect.TouchEff.GetCommand(view) != null)
                    {
                        TouchEffect.TouchEff.Tap(view);
                        return null;
                    }
                }
                if (element is Cell cell && cell.Parent is ListView listView)
                {
                    var cells = Platform.Children(listView).ToList();
                    listView.NotifyRowTapped(cells.IndexOf(cell), cell);
                    return null;
                }
                if (element.Parent is SelectableItemsView itemsView && itemsView.SelectionMode != SelectionMode.None)
                {
                    itemsView.SelectedItem = element.BindingContext;
                    return null;
                }
            }
            return $"'{Describe(target).Text}' does not react to a tap";
        }

        /// <summary>
        /// The user types into the field (or drags the slider) whose name (placeholder, automation id, else the label before it)
        /// starts the words; the rest is the text.
        /// </summary>
        public static string Type(string words)
        {
            var fields = Platform.ScreenPages.SelectMany(Platform.ShownPages).SelectMany(Visible).Where(i => i.Element is InputView || i.Element is Slider).ToList();
            string disabled = null;
            foreach (var item in fields.OrderByDescending(i => i.Text?.Length ?? 0))
            {
                var field = item.Element as InputView;
                foreach (var name in new[] { item.Text, item.Element.AutomationId }.Where(n => !string.IsNullOrEmpty(n)))
                {
                    if (!words.StartsWith(name, StringComparison.OrdinalIgnoreCase) || (words.Length > name.Length && words[name.Length] != ' '))
                        continue;
                    var text = words.Length > name.Length ? words.Substring(name.Length + 1) : "";
                    if (item.Element is Slider slider)
                    {
                        if (!Enabled(slider))
                        {
                            disabled ??= $"slider '{name}' is disabled";
                            continue;
                        }
                        // The user drags the slider to the value.
                        slider.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                        return null;
                    }
                    field.Focus();
                    if (text.Length <= field.MaxLength)
                        Enter(field, text);
                    else
                        // More keys than the field takes: key by key into the field with the focus, as far as it takes them
                        // (a one-time code's boxes move the focus on).
                        foreach (var key in text)
                            if (Platform.Focused is InputView focused && (focused.Text?.Length ?? 0) < focused.MaxLength)
                                Enter(focused, focused.Text + key);
                    return null;
                }
            }
            return disabled ?? $"no field named like '{words}'";
        }

        /// <summary>Whether the user can use the element: it and the views around it are enabled.</summary>
        private static bool Enabled(Element element) =>
            !(element is VisualElement visual && !visual.IsEnabled) && (element.Parent == null || element.Parent is Page || Enabled(element.Parent));

        private static void Enter(InputView field, string text)
        {
            if (Platform.GetRenderer(field) is EntryRenderer renderer && renderer.Control != null)
                renderer.Control.Text = text;
            else
                ((IElementController)field).SetValueFromRenderer(InputView.TextProperty, text);
        }

        /// <summary>The user picks an item: of a picker, else of a list (as a tap on it).</summary>
        public static string Select(string text)
        {
            if (ListPopupWindow.Showing is ListPopupWindow list)
            {
                var row = list.Rows.Select(RowText).ToList().FindIndex(t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase));
                if (row < 0)
                    return $"no item '{text}' in the list popup";
                list.PerformItemClick(row);
                return null;
            }

            var pickers = Platform.ScreenPages.SelectMany(Platform.ShownPages).SelectMany(Visible).Select(i => i.Element).OfType<Picker>();
            foreach (var picker in new[] { Platform.Focused as Picker }.Where(p => p != null).Concat(pickers))
            {
                var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
                if (index >= 0)
                {
                    picker.SelectedIndex = index;
                    picker.Unfocus();
                    return null;
                }
            }

            var item = Find(text, i => i.Text != null && InList(i.Element)).FirstOrDefault();
            return item == null ? $"no item '{text}' on screen" : TapElement(item.Element);
        }

        /// <summary>The back button closes an open picker dialog; false when none is open.</summary>
        public static bool ClosePickerDialog()
        {
            if (ListPopupWindow.Showing is ListPopupWindow list)
            {
                list.Dismiss();
                return true;
            }
            if (!(Platform.Focused is Picker picker))
                return false;
            picker.Unfocus();
            return true;
        }

        /// <summary>The text a list popup's row shows: its first text view with text.</summary>
        private static string RowText(Android.Views.View row) => row switch
        {
            Android.Widget.TextView text => text.Text,
            Android.Views.ViewGroup group => Enumerable.Range(0, group.ChildCount).Select(i => RowText(group.GetChildAt(i))).FirstOrDefault(t => !string.IsNullOrEmpty(t)),
            _ => null,
        };

        private static bool InList(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is ListView || parent is ItemsView || BindableLayout.GetItemsSource(parent) != null)
                    return true;
            }
            return false;
        }

        /// <summary>Saves each canvas on screen (charts; not images) as a PNG in the folder; returns the files written.</summary>
        public static IEnumerable<string> Snapshot(string folder)
        {
            Directory.CreateDirectory(folder);
            var files = new List<string>();
            var canvases = Platform.ScreenPages.SelectMany(Platform.ShownPages).SelectMany(Visible).Select(i => i.Element)
                .OfType<View>().Where(v => v.GetType().GetMethod("SaveSnapshot") != null && SourceName(v) == null);
            foreach (var canvas in canvases)
            {
                canvas.GetType().GetMethod("InvalidateSurface")?.Invoke(canvas, null);
                if (canvas.GetType().GetProperty("LastImage")?.GetValue(canvas) == null)
                    continue;
                var path = Path.Combine(folder, $"{files.Count + 1:00}_{canvas.AutomationId ?? canvas.GetType().Name}.png");
                canvas.GetType().GetMethod("SaveSnapshot").Invoke(canvas, new object[] { path });
                files.Add(path);
            }
            return files;
        }
    }
}
