/*
 * Tests how SliderView, StepperView and RangeSliderView take typed, dragged and bound values.
 * Typed text is snapped to the step and precision, out-of-range text is put back, and accepted
 * values go to the change commands. The views are built without a running app, so each test
 * instance first installs TestPlatformServices.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using JALTETOR.Controls.Inputs;
using Xamarin.Forms;
using Xunit;

namespace JALTETOR.Tests.Controls
{
    /// <summary>
    /// Typed values go through NumericEntryEffect and the Extensions.Types rules.
    /// </summary>
    public class NumericInputTests
    {
        public NumericInputTests()
        {
            TestPlatformServices.EnsureSet();
            // Fixes the UI culture so the results do not depend on the machine's UI language.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Setting Text and then raising Completed imitates a user typing a value and confirming it
        /// with Enter.
        /// </summary>
        private static void Type(Element view, string entryName, string text)
        {
            var entry = view.FindByName<Entry>(entryName);
            entry.Text = text;
            ((IEntryController) entry).SendCompleted();
        }

        [Fact]
        public void SliderViewSnapsTypedIntegerToStepAndRevertsOutOfRangeText()
        {
            object sent = null;
            var view = new SliderView { Max = 20, IntegerStep = 5, ValueChangedCommand = new Command(p => sent = p) };

            // With IntegerStep 5, 12 lands on 10, the step below it, and the command receives the
            // int 10, not a double.
            Type(view, "Entry", "12");
            Assert.Equal(10d, view.Value);
            Assert.Equal(10, sent);

            // 25 is above Max 20, so the value stays 10 and the entry's text is put back to "10".
            Type(view, "Entry", "25");
            Assert.Equal(10d, view.Value);
            Assert.Equal("10", view.FindByName<Entry>("Entry").Text);

            // A minimum off the step grid: 3 snaps to 2, below it.
            var odd = new SliderView { Min = 3, Max = 9, IntegerStep = 2 };
            Type(odd, "Entry", "3");
            // Because 2 is under Min, the value ends at the minimum 3 instead.
            Assert.Equal(3d, odd.Value);
        }

        [Fact]
        public void SliderViewSnapsTypedDecimalToStepAndPrecisionAndShowsTheValue()
        {
            var view = new SliderView { Max = 10, ValueType = typeof(double) };
            var entry = view.FindByName<Entry>("Entry");

            // With no DecimalStep set, values keep one decimal: 2.34 becomes 2.3, and the entry
            // shows the kept value rather than the typed one.
            Type(view, "Entry", "2.2");
            Assert.Equal(2.2, view.Value);
            Type(view, "Entry", "2.3");
            Assert.Equal(2.3, view.Value);
            Type(view, "Entry", "2.34");
            Assert.Equal(2.3, view.Value);
            Assert.Equal("2.3", entry.Text);

            // With a step of 0.5, 3.9 goes to the nearer grid point 4 rather than 3.5, and a whole
            // value is shown without a decimal point.
            view.DecimalStep = 0.5;
            Type(view, "Entry", "3.9");
            Assert.Equal(4d, view.Value);
            Assert.Equal("4", entry.Text);
        }

        /// <summary>A view model whose Value announces every set, as the sidebar's does on the parameter's changes.</summary>
        private class ValueSource : System.ComponentModel.INotifyPropertyChanged
        {
            private double _value;
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public double Value
            {
                get => _value;
                // Raises PropertyChanged on every set, with no equality check.
                set { _value = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Value))); }
            }
        }

        [Fact]
        public void SliderViewTakesTheBoundValueAgainAfterTheUserMovedIt()
        {
            var source = new ValueSource { Value = 10 };
            var view = new SliderView { Max = 20, BindingContext = source };
            view.SetBinding(SliderView.ValueProperty, nameof(ValueSource.Value), BindingMode.TwoWay);

            // Moving the inner slider writes 15 through the two-way binding into source.Value.
            view.FindByName<Slider>("Slider").Value = 15;
            Assert.Equal(15d, view.Value);

            // The source now holds 15, so setting 10 notifies the view, which must update both its
            // Value and the entry's text.
            source.Value = 10;
            Assert.Equal(10d, view.Value);
            Assert.Equal("10", view.FindByName<Entry>("Entry").Text);
        }

        [Fact]
        public void StepperViewButtonsFollowABoundValueAndStepExactlyToMaxAndMin()
        {
            // The value starts at 0, so the first button, which lowers the value, starts disabled.
            var view = new StepperView { Max = 0.3, Step = 0.1 };
            var buttons = ((Grid) view.Content).Children.OfType<Button>().ToList();
            Assert.False(buttons[0].IsEnabled);

            view.SetValue(StepperView.ValueProperty, 0.2);
            Assert.True(buttons[0].IsEnabled);
            Assert.True(buttons[1].IsEnabled);

            ((IButtonController) buttons[1]).SendClicked();
            Assert.Equal(0.3, view.Value);
            Assert.False(buttons[1].IsEnabled);

            // Three steps down from 0.3 must end at exactly 0, not at a small leftover from double
            // subtraction.
            for (var i = 0; i < 3; i++)
                ((IButtonController) buttons[0]).SendClicked();
            Assert.Equal(0d, view.Value);
        }

        [Fact]
        public void RangeSliderViewKeepsTypedLowerValueAtOrBelowUpperValue()
        {
            object sent = null;
            var view = new RangeSliderView { Max = 100, LowerValueChangedCommand = new Command(p => sent = p) };
            view.UpperValue = 50;

            // 70 is above UpperValue 50, so it is refused, and both the lower value and its entry
            // stay at 0.
            Type(view, "EntryLowerValue", "70");
            Assert.Equal(0d, view.LowerValue);
            Assert.Equal("0", view.FindByName<Entry>("EntryLowerValue").Text);

            Type(view, "EntryLowerValue", "20");
            Assert.Equal(20d, view.LowerValue);
            // As with SliderView, the command receives the int 20.
            Assert.Equal(20, sent);

            // A decimal range takes a value one step (0.1) from the last, which the double gap 2.3 - 2.2 falls short of.
            var range = new RangeSliderView { ValueType = typeof(double), Max = 10 };
            range.UpperValue = 5;
            Type(range, "EntryLowerValue", "2.2");
            Type(range, "EntryLowerValue", "2.3");
            Assert.Equal(2.3, range.LowerValue);
        }
    }
}
