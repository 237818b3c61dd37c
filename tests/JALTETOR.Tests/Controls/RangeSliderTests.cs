/*
 * Checks that RangeSlider keeps its values ordered, from MinimumValue through LowerValue and
 * UpperValue to MaximumValue. It also checks that values snap to StepValue and that
 * LowerValueChanged is raised only when the lower value really changes.
 */
using JALTETOR.Utils.Xamarin.Views.RangeSliderNS;
using Xunit;

namespace JALTETOR.Tests.Controls
{
    public class RangeSliderTests
    {
        public RangeSliderTests() => TestPlatformServices.EnsureSet();

        [Fact]
        public void ValuesStayOrderedWithinRangeAndOnSteps()
        {
            var slider = new RangeSlider { MaximumValue = 100, StepValue = 5 };
            var lowerChanges = 0;
            slider.LowerValueChanged += (s, e) => lowerChanges++;

            slider.UpperValue = 60;
            // 72 is above UpperValue 60, so it is clamped to 60; the 12 set next snaps to 10 with
            // step 5.
            slider.LowerValue = 72;
            Assert.Equal(60, slider.LowerValue);
            slider.LowerValue = 12;
            Assert.Equal(10, slider.LowerValue);
            slider.UpperValue = 150;
            Assert.Equal(100, slider.UpperValue);
            // The lower value changed twice, 0 to 60 and 60 to 10; clamping UpperValue from 150 to
            // 100 did not raise the event.
            Assert.Equal(2, lowerChanges);

            slider.MinimumValue = 20;
            Assert.Equal(20, slider.LowerValue);
            slider.LowerValue = 40;
            // Lowering the maximum to 30 pulls the upper value down to 30, and the lower value 40
            // follows so it stays at or below the upper one.
            slider.MaximumValue = 30;
            Assert.Equal(30, slider.UpperValue);
            Assert.Equal(30, slider.LowerValue);
        }
    }
}
