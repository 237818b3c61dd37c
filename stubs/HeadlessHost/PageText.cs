// Stand-in for the Xamarin.Forms platform head's renderers: a page is drawn as lines of text (labels, buttons,
// entries, 2D views ... of its visual tree), and a tap or a typed value reaches an element the way a user's input does;
// a 2D view's drawing is saved as a PNG, as a screenshot shows it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using JALTETOR.Resources;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace HeadlessHost
{
    /// <summary>Runs on the main thread only.</summary>
    public static class PageText
    {
        private static readonly BindablePropertyKey IsFocusedPropertyKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(null);

        private static Dictionary<string, string> _iconNames;

        private enum Kind { Text, Input }

        private class Line
        {
            public VisualElement Element;
            public string Text;
            public Kind Kind;
            public int Depth;
            public View TapTarget;
            public bool Enabled;
            public int InputNumber;
        }

        public static string Render(Page page)
        {
            if (page == null) return "(no page)";
            var text = new StringBuilder();
            foreach (var line in Lines(page))
            {
                text.Append(' ', 2 + 2 * line.Depth);
                if (line.Kind == Kind.Input) text.Append($"<{line.InputNumber} {line.Text}>");
                else if (line.TapTarget != null) text.Append($"[{line.Text}]");
                else text.Append(line.Text);
                if (!line.Enabled && (line.Kind == Kind.Input || line.TapTarget != null)) text.Append(" (disabled)");
                text.Append('\n');
            }
            return text.ToString();
        }

        /// <summary>tap TEXT[@N]: taps the (N-th) element showing TEXT, or its nearest ancestor that reacts to a tap.</summary>
        public static string Tap(Page page, string argument, Pointer pointer)
        {
            var (text, index) = SplitIndex(argument);
            var lines = Lines(page).ToList();
            var matches = lines.Where(line => string.Equals(line.Text, text, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
                matches = lines.Where(line => line.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (matches.Count == 0) return $"(nothing shows \"{text}\")";
            if (matches.Any(line => line.TapTarget != null)) matches = matches.Where(line => line.TapTarget != null).ToList();
            if (index > matches.Count) return $"(only {matches.Count} elements show \"{text}\")";
            var match = matches[index - 1];
            if (match.TapTarget == null)
            {
                pointer.MoveTo(match.Element);
                return $"(\"{match.Text}\" does not react to a tap; the pointer rests on it)";
            }
            if (!match.Enabled) return $"(\"{match.Text}\" is disabled)";

            pointer.Click(match.Element);

            switch (match.TapTarget)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                default:
                    // Every TapGestureRecognizer on the target fires once for this single tap,
                    // whatever its NumberOfTapsRequired; on a real platform a recognizer that
                    // needs two taps would not fire for one.
                    foreach (var recognizer in match.TapTarget.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        recognizer.SendTapped(match.TapTarget);
                    break;
            }
            var more = matches.Count > 1 && index == 1 ? $" (1 of {matches.Count}: use {text}@N)" : string.Empty;
            return $"(tapped \"{match.Text}\"){more}";
        }

        /// <summary>type ENTRY VALUE: ENTRY is the number shown in &lt;N ...&gt; or the entry's placeholder / name.</summary>
        public static string Type(Page page, string argument)
        {
            var inputs = Lines(page).Where(line => line.Kind == Kind.Input).ToList();
            Line input = null;
            string value = null;
            var space = argument.IndexOf(' ');
            var first = space < 0 ? argument : argument.Substring(0, space);
            if (int.TryParse(first, out var number) && number >= 1 && number <= inputs.Count)
            {
                input = inputs[number - 1];
                value = space < 0 ? string.Empty : argument.Substring(space + 1);
            }
            else
            {
                foreach (var candidate in inputs.OrderByDescending(line => Name(line.Element).Length))
                {
                    var name = Name(candidate.Element);
                    if (name.Length == 0 || !argument.StartsWith(name, StringComparison.OrdinalIgnoreCase)) continue;
                    if (argument.Length > name.Length && argument[name.Length] != ' ') continue;
                    input = candidate;
                    value = argument.Substring(name.Length).Trim();
                    break;
                }
            }
            if (input == null) return $"(no entry \"{first}\": use the number shown in <N ...>)";
            if (!input.Enabled) return $"(entry {input.InputNumber} is disabled)";

            var element = input.Element;
            switch (element)
            {
                case Picker picker:
                    var index = picker.Items.ToList().FindIndex(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 && int.TryParse(value, out var position)) index = position - 1;
                    if (index < 0 || index >= picker.Items.Count) return $"(\"{value}\" is not one of: {string.Join(" | ", picker.Items)})";
                    picker.SelectedIndex = index;
                    break;
                case Slider slider:
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var sliderValue)) return $"(\"{value}\" is not a number)";
                    // As a user drags the thumb there and lets it go.
                    ((ISliderController)slider).SendDragStarted();
                    // The value jumps straight to the typed number, so ValueChanged is raised
                    // once; a real drag raises it for the values the thumb passes on its way.
                    slider.Value = sliderValue;
                    ((ISliderController)slider).SendDragCompleted();
                    break;
                case Entry entry:
                    // As a user does: focus the entry, enter the text, press Enter, leave it.
                    entry.SetValue(IsFocusedPropertyKey, true);
                    // The whole text is set in one step, so TextChanged fires once rather than per
                    // keystroke, and MaxLength is not applied here as a real platform entry
                    // applies it while the user types.
                    entry.Text = value;
                    entry.SendCompleted();
                    entry.SetValue(IsFocusedPropertyKey, false);
                    break;
            }
            return $"(typed \"{value}\" into {input.InputNumber})";
        }

        /// <summary>save PATH: what the page's visible 2D views draw now, painted as on invalidation, as PNGs (the N-th to PATH-N).</summary>
        public static string Save(Page page, string argument)
        {
            var canvases = Canvases(page);
            if (canvases.Count == 0) return "(no 2D view on this page)";
            if (argument.Length == 0) return "(save PATH)";
            var path = ConsoleFiles.FullPath(null, argument);
            var saved = new List<string>();
            foreach (var canvas in canvases)
            {
                var file = saved.Count == 0 ? path : Path.Combine(Path.GetDirectoryName(path),
                    $"{Path.GetFileNameWithoutExtension(path)}-{saved.Count + 1}{Path.GetExtension(path)}");
                SKData png = null;
                void Copy(object sender, SKPaintSurfaceEventArgs args)
                {
                    using var image = args.Surface.Snapshot();
                    png = image.Encode(SKEncodedImageFormat.Png, 100);
                }
                canvas.PaintSurface += Copy;
                canvas.InvalidateSurface();
                canvas.PaintSurface -= Copy;
                if (png == null) return "(the 2D view has no size)";
                try
                {
                    using (png) File.WriteAllBytes(file, png.ToArray());
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    return $"(cannot write {file}: {exception.Message})";
                }
                saved.Add(file);
            }
            return $"(saved {string.Join(", ", saved)})";
        }

        /// <summary>point X Y: the mouse pointer rests on pixel (X, Y) of the page's first visible 2D view.</summary>
        public static string Point(Page page, string argument, Pointer pointer)
        {
            var numbers = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (numbers.Length != 2 || !int.TryParse(numbers[0], out var x) || !int.TryParse(numbers[1], out var y)) return "(point X Y)";
            var canvas = Canvases(page).FirstOrDefault();
            if (canvas == null) return "(no 2D view on this page)";
            var (width, height) = Pixels(canvas);
            if (x < 0 || y < 0 || x >= width || y >= height) return $"(the 2D view is {width}x{height} pixels)";
            pointer.MoveTo(canvas, new SKPoint(x, y));
            return $"(the pointer rests on {x}, {y} of the 2D view)";
        }

        private static List<SKCanvasView> Canvases(Page page) => Lines(page).Select(line => line.Element).OfType<SKCanvasView>().ToList();

        // The size of the surface the view last painted (it paints whenever it is laid out).
        private static (int Width, int Height) Pixels(SKCanvasView canvas) => ((int)canvas.CanvasSize.Width, (int)canvas.CanvasSize.Height);

        private static (string Text, int Index) SplitIndex(string argument)
        {
            var at = argument.LastIndexOf('@');
            if (at > 0 && int.TryParse(argument.Substring(at + 1), out var index) && index >= 1)
                return (argument.Substring(0, at).Trim(), index);
            return (argument.Trim(), 1);
        }

        private static IEnumerable<Line> Lines(Page page)
        {
            var lines = new List<Line>();
            if (page != null) Walk(page, 0, lines);
            var inputNumber = 0;
            foreach (var line in lines.Where(line => line.Kind == Kind.Input)) line.InputNumber = ++inputNumber;
            return lines;
        }

        private static void Walk(Element element, int depth, List<Line> lines)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible || InZeroWidthColumns(visual)) return;
                var (text, kind) = Describe(visual);
                if (text != null)
                {
                    var target = TapTarget(visual);
                    // Unlike a real Image renderer, which draws every visible image, this leaves
                    // out an Image that has no tap target, so only images a user can tap get a
                    // line.
                    if (text.Length > 0 && (!(visual is Image) || target != null))
                        lines.Add(new Line { Element = visual, Text = text, Kind = kind, Depth = depth, TapTarget = target, Enabled = IsEnabled(visual) });
                    return;
                }
            }
            // The items a BindableLayout made from its ItemsSource are indented under their layout.
            var itemDepth = element is Layout && BindableLayout.GetItemsSource(element) != null ? depth + 1 : depth;
            foreach (var child in element.LogicalChildren) Walk(child, itemDepth, lines);
        }

        /// <summary>The text an element shows (null for containers, whose children are walked).</summary>
        private static (string, Kind) Describe(VisualElement element)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null
                        ? string.Concat(label.FormattedText.Spans.Select(span => span.Text))
                        : label.Text;
                    return (IconOrText(text), Kind.Text);
                case Button button:
                    return (IconOrText(button.Text) is var buttonText && buttonText.Length > 0 ? buttonText : ImageName(button.ImageSource), Kind.Text);
                case Image image:
                    return (ImageName(image.Source), Kind.Text);
                case Entry entry:
                    return ($"{Name(entry)}: \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"", Kind.Input);
                case Picker picker:
                    return ($"{Name(picker)}: \"{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}\" of {string.Join(" | ", picker.Items)}", Kind.Input);
                case Slider slider:
                    return ($"{Name(slider)}: {slider.Value.ToString(CultureInfo.InvariantCulture)} ({slider.Minimum.ToString(CultureInfo.InvariantCulture)}..{slider.Maximum.ToString(CultureInfo.InvariantCulture)})", Kind.Input);
                case CheckBox checkBox:
                    return (checkBox.IsChecked ? "x" : " ", Kind.Text);
                case ActivityIndicator activityIndicator:
                    return (activityIndicator.IsRunning ? "(busy)" : string.Empty, Kind.Text);
                case BoxView _:
                    return (string.Empty, Kind.Text);
                case SKCanvasView canvas:
                    var (width, height) = Pixels(canvas);
                    return ($"2D view {width}x{height}", Kind.Text);
                default:
                    return (null, Kind.Text);
            }
        }

        private static string Name(VisualElement element)
        {
            var name = (element as Entry)?.Placeholder ?? (element as Picker)?.Title;
            if (string.IsNullOrEmpty(name)) name = element.AutomationId;
            if (string.IsNullOrEmpty(name)) name = element.StyleId;
            return name ?? string.Empty;
        }

        private static View TapTarget(VisualElement element)
        {
            if (Cover(element) is BoxView cover) return cover;
            if (element is Button || element is CheckBox)
                return (View)element;
            for (var current = (Element)element; current != null && !(current is Page); current = current.Parent)
                if (current is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
            return null;
        }

        private static bool IsEnabled(VisualElement element)
        {
            if (Cover(element) is BoxView cover && !cover.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return false;
            for (var current = (Element)element; current != null; current = current.Parent)
                if (current is VisualElement visual && !visual.IsEnabled) return false;
            return true;
        }

        /// <summary>A view only in Grid columns of zero width (e.g. "48, 0, *") takes no room, so it is not shown.</summary>
        private static bool InZeroWidthColumns(VisualElement element)
        {
            if (!(element.Parent is Grid grid) || grid.ColumnDefinitions.Count == 0) return false;
            return Enumerable.Range(Grid.GetColumn(element), Grid.GetColumnSpan(element))
                .All(column => column < grid.ColumnDefinitions.Count && grid.ColumnDefinitions[column].Width.Equals(new GridLength(0)));
        }

        /// <summary>
        /// The overlay that lies on top of element and takes the pointer: a visible BoxView placed after it (or after one of
        /// its ancestors) over the same cells of a Grid, or over a whole AbsoluteLayout; the outermost one wins.
        /// </summary>
        private static BoxView Cover(Element element)
        {
            BoxView cover = null;
            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                if (!(current is View view) || !(current.Parent is Grid || current.Parent is AbsoluteLayout)) continue;
                var layout = (Layout<View>)current.Parent;
                foreach (var box in layout.Children.Skip(layout.Children.IndexOf(view) + 1).OfType<BoxView>())
                    if (box.IsVisible && (layout is Grid ? Covers(box, view) : AbsoluteLayout.GetLayoutBounds(box) == new Rectangle(0, 0, 1, 1)))
                        cover = box;
            }
            return cover;
        }

        private static bool Covers(View box, View view)
            => Grid.GetRow(box) <= Grid.GetRow(view) && Grid.GetRow(box) + Grid.GetRowSpan(box) >= Grid.GetRow(view) + Grid.GetRowSpan(view)
               && Grid.GetColumn(box) <= Grid.GetColumn(view) && Grid.GetColumn(box) + Grid.GetColumnSpan(box) >= Grid.GetColumn(view) + Grid.GetColumnSpan(view);

        private static string ImageName(ImageSource source)
        {
            var file = (source as FileImageSource)?.File;
            return string.IsNullOrEmpty(file) ? string.Empty : $"image {System.IO.Path.GetFileNameWithoutExtension(file)}";
        }

        /// <summary>Icon font glyphs (private use characters) are shown by their name in the app's Icons.</summary>
        private static string IconOrText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            text = string.Join(" ", text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).Trim();
            if (!text.All(character => character >= '\uE000' && character <= '\uF8FF' || char.IsSurrogate(character))) return text;
            _iconNames ??= typeof(Icons).GetFields(BindingFlags.Public | BindingFlags.Static)
                .ToDictionary(field => (string)field.GetValue(null), field => field.Name);
            return _iconNames.TryGetValue(text, out var name) ? $"icon {name}" : "icon";
        }
    }
}
