/*
 * A tab whose Command, IsActive and Text are bindable properties. Each is wrapped by a CLR
 * property that only reads and writes through GetValue and SetValue.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls
{
    /// <summary>
    /// One tab of the tab bar; a tap runs Command with the tab's view model (its binding context).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabView : ContentView
    {
        /// <summary>
        /// Has no default, so Command stays null until it is bound or set.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TabView));

        /// <summary>
        /// Defaults to false, so a tab shows as inactive until it is set otherwise.
        /// </summary>
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(TabView), false);

        /// <summary>
        /// Defaults to an empty string instead of null.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabView), string.Empty);

        public TabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and XAML set the bindable properties directly, so logic added to these wrappers
        /// would be bypassed.
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
