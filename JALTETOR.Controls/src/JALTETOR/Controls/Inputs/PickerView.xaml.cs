/*
 * Wraps an inner control named picker, declared in XAML, in a ContentView and exposes its items,
 * selected item, display binding and a selection command as bindable properties. Each CLR setter
 * skips a value equal to the current one, stores it through SetValue, then raises a change
 * notification under its own name. Only the display binding is pushed into picker from code, by
 * its setter and by its property-changed handler.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JALTETOR.Controls.Inputs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerView : ContentView
    {
        /// <summary>
        /// Registered under the literal name Items, which must match the CLR property name for
        /// bindings and XAML to resolve it.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create("Items", typeof(IList), typeof(PickerView), null, BindingMode.OneWay);

        public static readonly BindableProperty SelectedIndexChangedCommandProperty =
            BindableProperty.Create(nameof(SelectedIndexChangedCommand), typeof(ICommand), typeof(PickerView),
                propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to two-way, so a binding on SelectedItem both supplies and receives the value
        /// unless the binding sets its own mode.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PickerView), null, BindingMode.TwoWay);

        public static readonly BindableProperty ItemDisplayBindingProperty =
            BindableProperty.Create(nameof(ItemDisplayBinding), typeof(BindingBase), typeof(PickerView),
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((PickerView) bindable).picker.ItemDisplayBinding = (BindingBase) newValue,
                defaultBindingMode: BindingMode.OneWay);

        public IList Items
        {
            get => (IList) GetValue(ItemsProperty);
            set
            {
                // Bindings call SetValue directly and skip this setter, so this equality guard
                // only applies to assignments made in code.
                if (Equals(Items, value)) return;
                SetValue(ItemsProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand SelectedIndexChangedCommand
        {
            get => (ICommand) GetValue(SelectedIndexChangedCommandProperty);
            set
            {
                if (Equals(SelectedIndexChangedCommand, value)) return;
                SetValue(SelectedIndexChangedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value)) return;
                SetValue(SelectedItemProperty, value);
                // OnPropertyChanged takes the calling member's name, so the notification is raised
                // for SelectedItem.
                OnPropertyChanged();
            }
        }

        public BindingBase ItemDisplayBinding
        {
            get => (BindingBase) GetValue(ItemDisplayBindingProperty);
            set
            {
                if (Equals(ItemDisplayBinding, value)) return;
                // The XAML does not bind the inner picker's display binding, so it is copied
                // across here and, for a binding or SetValue, by the property's changed handler.
                picker.ItemDisplayBinding = value;
                SetValue(ItemDisplayBindingProperty, value);
                OnPropertyChanged();
            }
        }

        public PickerView()
        {
            // Creates picker; until this runs, picker is null and the ItemDisplayBinding handler
            // would throw.
            InitializeComponent();
        }
    }
}
