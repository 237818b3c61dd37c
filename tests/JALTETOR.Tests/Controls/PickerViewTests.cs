/*
 * Tests that PickerView passes its Items, its selection and its display binding through to the
 * inner Picker named "picker". It also checks that a selection runs the view's command with the
 * selected item.
 */
using System.Collections.Generic;
using JALTETOR.Controls.Inputs;
using Xamarin.Forms;
using Xunit;

namespace JALTETOR.Tests.Controls
{
    public class PickerViewTests
    {
        /// <summary>
        /// The views are built outside a platform, so the Xamarin.Forms services must be installed
        /// first.
        /// </summary>
        public PickerViewTests() => TestPlatformServices.EnsureSet();

        [Fact]
        public void SelectingAnItemRunsTheCommandWithIt()
        {
            object sent = null;
            var view = new PickerView
            {
                Items = new List<string> { "a", "b" },
                SelectedIndexChangedCommand = new Command(p => sent = p)
            };

            // Setting the index on the inner picker, as a user's choice would, must reach the
            // outer view. The command gets the item "b" itself, not the index 1.
            view.FindByName<Picker>("picker").SelectedIndex = 1;

            Assert.Equal("b", sent);
            Assert.Equal("b", view.SelectedItem);
        }

        [Fact]
        public void ABoundDisplayBindingReachesTheInnerPicker()
        {
            var view = new PickerView { Items = new List<Item> { new Item { Name = "Onboard LED" } } };
            // The Binding object is set as the property's value, and the inner picker's Items must
            // then show each item's Name text.
            view.SetValue(PickerView.ItemDisplayBindingProperty, new Binding(nameof(Item.Name)));

            Assert.Equal(new[] { "Onboard LED" }, view.FindByName<Picker>("picker").Items);
        }

        public class Item
        {
            public string Name { get; set; }
        }
    }
}
