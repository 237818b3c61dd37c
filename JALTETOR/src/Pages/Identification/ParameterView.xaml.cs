/*
 * A XAML content view whose three bindable properties let a parent bind a row's data; each
 * property wrapper only calls GetValue or SetValue, so bindings and code read the same stored
 * value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Identification
{
    /// <summary>
    /// One identification row: name and value, with a divider above every row but the first.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterView : ContentView
    {
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(ParameterView));

        /// <summary>
        /// Typed object, so a value of any type can be bound and shown.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(ParameterView));

        /// <summary>
        /// Defaults to true, so a row counts as the first only when its parent sets this to false.
        /// </summary>
        public static readonly BindableProperty IsNotFirstProperty =
            BindableProperty.Create(nameof(IsNotFirst), typeof(bool), typeof(ParameterView), true);

        public ParameterView()
        {
            InitializeComponent();
        }

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool IsNotFirst
        {
            get => (bool)GetValue(IsNotFirstProperty);
            set => SetValue(IsNotFirstProperty, value);
        }
    }
}
