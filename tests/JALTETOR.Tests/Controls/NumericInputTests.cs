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
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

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

            Type(view, "Entry", "12");
            Assert.Equal(10d, view.Value);
            Assert.Equal(10, sent);

            Type(view, "Entry", "25");
            Assert.Equal(10d, view.Value);
            Assert.Equal("10", view.FindByName<Entry>("Entry").Text);
        }

        [Fact]
        public void StepperViewButtonsFollowABoundValueAndStepExactlyToMaxAndMin()
        {
            var view = new StepperView { Max = 0.3, Step = 0.1 };
            var buttons = ((Grid) view.Content).Children.OfType<Button>().ToList();
            Assert.False(buttons[0].IsEnabled);

            view.SetValue(StepperView.ValueProperty, 0.2);
            Assert.True(buttons[0].IsEnabled);
            Assert.True(buttons[1].IsEnabled);

            ((IButtonController) buttons[1]).SendClicked();
            Assert.Equal(0.3, view.Value);
            Assert.False(buttons[1].IsEnabled);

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

            Type(view, "EntryLowerValue", "70");
            Assert.Equal(0d, view.LowerValue);
            Assert.Equal("0", view.FindByName<Entry>("EntryLowerValue").Text);

            Type(view, "EntryLowerValue", "20");
            Assert.Equal(20d, view.LowerValue);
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
