/*
 * A XAML-built ContentView whose class holds no layout logic of its own. It declares bindable
 * properties for the text, placeholder, description and validation state. When focus leaves, it
 * passes Value to LostFocusCommand if CanExecute allows. IsValid is a nullable bool that starts at
 * null, so it has a third state besides true and false.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Inputs
{
    /// <summary>
    /// A text entry whose placeholder floats above it once text is entered, with a description
    /// below; with HasValidation it shows whether IsValid holds. When it loses focus,
    /// LostFocusCommand runs with the entered Value.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingEntryView : ContentView
    {
        /// <summary>
        /// TwoWay by default, so entered text flows back to a bound source without the binding
        /// naming a mode.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(FloatingEntryView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FloatingEntryView), string.Empty);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description), typeof(string), typeof(FloatingEntryView), string.Empty);

        public static readonly BindableProperty HasValidationProperty =
            BindableProperty.Create(nameof(HasValidation), typeof(bool), typeof(FloatingEntryView), false);

        /// <summary>
        /// A null default means IsValid is neither true nor false until something sets it.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool?), typeof(FloatingEntryView), null);

        public static readonly BindableProperty LostFocusCommandProperty =
            BindableProperty.Create(nameof(LostFocusCommand), typeof(ICommand), typeof(FloatingEntryView));

        public FloatingEntryView()
        {
            // InitializeComponent builds the child elements from the XAML; anything that touches
            // them must come after it.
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

        public string Description
        {
            get => (string) GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public bool HasValidation
        {
            get => (bool) GetValue(HasValidationProperty);
            set => SetValue(HasValidationProperty, value);
        }

        public bool? IsValid
        {
            get => (bool?) GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public ICommand LostFocusCommand
        {
            get => (ICommand) GetValue(LostFocusCommandProperty);
            set => SetValue(LostFocusCommandProperty, value);
        }

        private void Entry_OnUnfocused(object sender, FocusEventArgs e)
        {
            // A null command or a false CanExecute(Value) means nothing runs; both calls receive
            // the same Value.
            if (LostFocusCommand?.CanExecute(Value) == true) LostFocusCommand.Execute(Value);
        }
    }
}
