/*
 * Builds the two-thumb slider in code on an AbsoluteLayout: a track, a highlight between the
 * thumbs, two value labels and two round Frame thumbs. Coerce callbacks on LowerValue and
 * UpperValue clamp and snap every set, whether it comes from a binding or a drag. A change of
 * MinimumValue, MaximumValue or StepValue re-sets both values so they are coerced again. Value
 * changes and resizes call UpdateLayout, which turns values into x offsets across TrackWidth; look
 * properties call UpdateLook.
 */
using System;
using JALTETOR.Utils.Xamarin.Gestures;
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.Views.RangeSliderNS
{
    /// <summary>
    /// A slider with a lower and an upper thumb. LowerValue stays within MinimumValue..UpperValue
    /// and UpperValue within LowerValue..MaximumValue; with a StepValue above zero both snap to
    /// MinimumValue plus a whole number of steps. The thumbs are dragged by touch (pan) or mouse.
    /// </summary>
    public class RangeSlider : ContentView
    {
        /// <summary>
        /// MinimumValue, MaximumValue and StepValue are never checked against each other; a change
        /// to any of them re-coerces both values.
        /// </summary>
        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(nameof(MinimumValue),
            typeof(double), typeof(RangeSlider), 0d, propertyChanged: OnRangeChanged);

        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(nameof(MaximumValue),
            typeof(double), typeof(RangeSlider), 1d, propertyChanged: OnRangeChanged);

        /// <summary>
        /// Coercion reads UpperValue as it stands. With UpperValue still at its default 1, setting
        /// LowerValue to 20 stores 1, so raise UpperValue first. Lowering both needs LowerValue set
        /// first.
        /// </summary>
        public static readonly BindableProperty LowerValueProperty = BindableProperty.Create(nameof(LowerValue),
            typeof(double), typeof(RangeSlider), 0d, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((RangeSlider) bindable).CoerceLower((double) value),
            propertyChanged: (bindable, oldValue, newValue) =>
                ((RangeSlider) bindable).OnValueChanged(((RangeSlider) bindable).LowerValueChanged));

        public static readonly BindableProperty UpperValueProperty = BindableProperty.Create(nameof(UpperValue),
            typeof(double), typeof(RangeSlider), 1d, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((RangeSlider) bindable).CoerceUpper((double) value),
            propertyChanged: (bindable, oldValue, newValue) =>
                ((RangeSlider) bindable).OnValueChanged(((RangeSlider) bindable).UpperValueChanged));

        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue),
            typeof(double), typeof(RangeSlider), 0d, propertyChanged: OnRangeChanged);

        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor),
            typeof(Color), typeof(RangeSlider), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty ThumbBorderColorProperty = BindableProperty.Create(nameof(ThumbBorderColor),
            typeof(Color), typeof(RangeSlider), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TrackHighlightColorProperty = BindableProperty.Create(nameof(TrackHighlightColor),
            typeof(Color), typeof(RangeSlider), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor),
            typeof(Color), typeof(RangeSlider), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty ThumbSizeProperty = BindableProperty.Create(nameof(ThumbSize),
            typeof(double), typeof(RangeSlider), 20d, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TrackSizeProperty = BindableProperty.Create(nameof(TrackSize),
            typeof(double), typeof(RangeSlider), 2d, propertyChanged: OnLookChanged);

        public static readonly BindableProperty ValueLabelStyleProperty = BindableProperty.Create(nameof(ValueLabelStyle),
            typeof(Style), typeof(RangeSlider), null, propertyChanged: OnLookChanged);

        private readonly AbsoluteLayout _layout = new AbsoluteLayout();
        private readonly BoxView _track = new BoxView();
        private readonly BoxView _trackHighlight = new BoxView();
        private readonly Frame _lowerThumb = new Frame { Padding = 0, HasShadow = false };
        private readonly Frame _upperThumb = new Frame { Padding = 0, HasShadow = false };
        private readonly Label _lowerLabel = new Label();
        private readonly Label _upperLabel = new Label();
        /// <summary>
        /// Value at the start of a touch pan, shared by both thumbs' pan handlers.
        /// </summary>
        private double _dragStartValue;

        public RangeSlider()
        {
            _layout.Children.Add(_track);
            _layout.Children.Add(_trackHighlight);
            _layout.Children.Add(_lowerLabel);
            _layout.Children.Add(_upperLabel);
            // Added last so the thumbs draw over the track, highlight and labels.
            _layout.Children.Add(_lowerThumb);
            _layout.Children.Add(_upperThumb);
            AddDragging(_lowerThumb, LowerValueProperty);
            AddDragging(_upperThumb, UpperValueProperty);
            _layout.SizeChanged += (sender, args) => UpdateLayout();
            Content = _layout;
            // Property-changed callbacks do not fire for default values, so the default look is
            // applied once here.
            UpdateLook();
        }

        public event EventHandler LowerValueChanged;
        public event EventHandler UpperValueChanged;

        public double MinimumValue { get => (double) GetValue(MinimumValueProperty); set => SetValue(MinimumValueProperty, value); }
        public double MaximumValue { get => (double) GetValue(MaximumValueProperty); set => SetValue(MaximumValueProperty, value); }
        public double LowerValue { get => (double) GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public double UpperValue { get => (double) GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }
        public double StepValue { get => (double) GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }
        public Color ThumbColor { get => (Color) GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public Color ThumbBorderColor { get => (Color) GetValue(ThumbBorderColorProperty); set => SetValue(ThumbBorderColorProperty, value); }
        public Color TrackHighlightColor { get => (Color) GetValue(TrackHighlightColorProperty); set => SetValue(TrackHighlightColorProperty, value); }
        public Color TrackColor { get => (Color) GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
        public double ThumbSize { get => (double) GetValue(ThumbSizeProperty); set => SetValue(ThumbSizeProperty, value); }
        public double TrackSize { get => (double) GetValue(TrackSizeProperty); set => SetValue(TrackSizeProperty, value); }
        public Style ValueLabelStyle { get => (Style) GetValue(ValueLabelStyleProperty); set => SetValue(ValueLabelStyleProperty, value); }

        /// <summary>
        /// The thumb's left edge runs from 0 to TrackWidth, so a thumb at MaximumValue ends at the
        /// right edge; for example, width 220 and ThumbSize 20 give 200. Before the first layout
        /// Width is -1, and the Max turns that into 0.
        /// </summary>
        private double TrackWidth => Math.Max(0, _layout.Width - ThumbSize);

        // Where the limits cross, MinimumValue wins for the lower value and MaximumValue for the upper one.
        private double CoerceLower(double value) => Math.Max(MinimumValue, Math.Min(UpperValue, Snap(value)));

        /// <summary>
        /// Example: range 0..10, StepValue 2, LowerValue 4. Setting 9 snaps to 8, since 4.5 rounds
        /// to the even 4, and 8 lies within 4..10.
        /// </summary>
        private double CoerceUpper(double value) => Math.Min(MaximumValue, Math.Max(LowerValue, Snap(value)));

        /// <summary>
        /// Steps count from MinimumValue: with MinimumValue 1 and StepValue 0.5, the value 2.3
        /// gives 1 + Round(2.6) * 0.5 = 2.5. A MaximumValue off the grid is still reached through
        /// the clamp in CoerceUpper.
        /// </summary>
        private double Snap(double value) =>
            StepValue > 0 ? MinimumValue + Math.Round((value - MinimumValue) / StepValue) * StepValue : value;

        private static void OnRangeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Setting a value again coerces it into the new range; upper, lower, upper again so
            // that both end inside MinimumValue..MaximumValue in order.
            var slider = (RangeSlider) bindable;
            slider.UpperValue = slider.UpperValue;
            slider.LowerValue = slider.LowerValue;
            slider.UpperValue = slider.UpperValue;
            // Needed even when neither value changed, because thumb positions are fractions of the
            // range.
            slider.UpdateLayout();
        }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((RangeSlider) bindable).UpdateLook();

        /// <summary>
        /// Called only from the propertyChanged callbacks, which fire only when the coerced value
        /// differs from the old one. Relayout comes first, so handlers see the thumbs already
        /// moved.
        /// </summary>
        private void OnValueChanged(EventHandler handler)
        {
            UpdateLayout();
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each thumb gets a touch pan recognizer and a mouse drag recognizer, both writing through
        /// SetValue so coercion applies to every step.
        /// </summary>
        private void AddDragging(Frame thumb, BindableProperty valueProperty)
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (sender, e) =>
            {
                // TotalX is measured from where the pan began, so it is added to the captured
                // start value; TrackWidth 200 and range 0..100 turn TotalX 50 into +25. A zero
                // TrackWidth skips the step.
                if (e.StatusType == GestureStatus.Started) _dragStartValue = (double) GetValue(valueProperty);
                else if (e.StatusType == GestureStatus.Running && TrackWidth > 0)
                    SetValue(valueProperty, _dragStartValue + e.TotalX / TrackWidth * (MaximumValue - MinimumValue));
            };
            thumb.GestureRecognizers.Add(pan);

            var mouseDrag = new MouseDragGestureRecognizer();
            // Captured per thumb, so a move counts only after that thumb's own Started.
            var dragging = false;
            mouseDrag.MouseDragUpdated += (sender, e) =>
            {
                if (e.StatusType == GestureStatus.Started) dragging = true;
                if (dragging && TrackWidth > 0)
                    SetValue(valueProperty, MinimumValue + (e.X - ThumbSize / 2) / TrackWidth * (MaximumValue - MinimumValue));
                // Checked after SetValue, so the Completed position is still applied.
                if (e.StatusType == GestureStatus.Completed) dragging = false;
            };
            thumb.GestureRecognizers.Add(mouseDrag);
        }

        private void UpdateLook()
        {
            _track.Color = TrackColor;
            _trackHighlight.Color = TrackHighlightColor;
            foreach (var thumb in new[] { _lowerThumb, _upperThumb })
            {
                thumb.BackgroundColor = ThumbColor;
                thumb.BorderColor = ThumbBorderColor;
                // A corner radius of half the size makes each square Frame round.
                thumb.CornerRadius = (float) (ThumbSize / 2);
            }
            _lowerLabel.Style = ValueLabelStyle;
            _upperLabel.Style = ValueLabelStyle;
            HeightRequest = Math.Max(ThumbSize, TrackSize);
            UpdateLayout();
        }

        /// <summary>
        /// Range 0..100, TrackWidth 200, LowerValue 25 and UpperValue 75 give lowerX 50 and upperX
        /// 150. The track and highlight start half a thumb in, so they run between thumb centres.
        /// An empty or inverted range puts the thumbs at 0 and TrackWidth.
        /// </summary>
        private void UpdateLayout()
        {
            var range = MaximumValue - MinimumValue;
            var lowerX = range > 0 ? (LowerValue - MinimumValue) / range * TrackWidth : 0;
            var upperX = range > 0 ? (UpperValue - MinimumValue) / range * TrackWidth : TrackWidth;
            // Height 40, ThumbSize 20 and TrackSize 2 give thumbY 10 and trackY 19, so the track
            // is centred on the thumbs.
            var thumbY = Math.Max(0, (_layout.Height - ThumbSize) / 2);
            var trackY = thumbY + (ThumbSize - TrackSize) / 2;
            AbsoluteLayout.SetLayoutBounds(_track, new Rectangle(ThumbSize / 2, trackY, TrackWidth, TrackSize));
            AbsoluteLayout.SetLayoutBounds(_trackHighlight, new Rectangle(lowerX + ThumbSize / 2, trackY, upperX - lowerX, TrackSize));
            AbsoluteLayout.SetLayoutBounds(_lowerThumb, new Rectangle(lowerX, thumbY, ThumbSize, ThumbSize));
            AbsoluteLayout.SetLayoutBounds(_upperThumb, new Rectangle(upperX, thumbY, ThumbSize, ThumbSize));
            AbsoluteLayout.SetLayoutBounds(_lowerLabel, new Rectangle(lowerX, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(_upperLabel, new Rectangle(upperX, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            _lowerLabel.Text = LowerValue.ToString();
            _upperLabel.Text = UpperValue.ToString();
        }
    }
}
