/*
 * A XAML-built ContentView around an entry. Value is bound two-way by default, so entered text
 * flows back to the binding source. IsDisabled drives the inner entry's IsEnabled through a
 * property-changed callback. When focus leaves, the unfocus handler hands Value to
 * UnfocusedCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Inputs
{
    /// <summary>
    /// A text entry; when it loses focus, UnfocusedCommand runs with the entered Value.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryView : ContentView
    {
        /// <summary>
        /// TwoWay by default, so a plain binding on Value also writes changes back to its source.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(EntryView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryView), string.Empty);

        public static readonly BindableProperty IsDisabledProperty =
            BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(EntryView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((EntryView) bindable).Entry.IsEnabled = !(bool) newValue);

        public static readonly BindableProperty UnfocusedCommandProperty =
            BindableProperty.Create(nameof(UnfocusedCommand), typeof(ICommand), typeof(EntryView));

        public EntryView()
        {
            InitializeComponent();
        }

        public string Value
        {
            get => (string) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Placeholder
        {
            get => (string) GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsDisabled
        {
            get => (bool) GetValue(IsDisabledProperty);
            set => SetValue(IsDisabledProperty, value);
        }

        public ICommand UnfocusedCommand
        {
            get => (ICommand) GetValue(UnfocusedCommandProperty);
            set => SetValue(UnfocusedCommandProperty, value);
        }

        private void Entry_OnUnfocused(object sender, FocusEventArgs e)
        {
            // Nothing runs when UnfocusedCommand is null or CanExecute(Value) returns false.
            if (UnfocusedCommand?.CanExecute(Value) == true) UnfocusedCommand.Execute(Value);
        }
    }
}
