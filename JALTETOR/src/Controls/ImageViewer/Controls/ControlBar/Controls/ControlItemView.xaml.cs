/*
 * Exposes six bindable properties (command, command parameter, icon, text, and active and disabled
 * flags) on a Xamarin.Forms content view whose layout comes from compiled XAML. Each property
 * pairs a static BindableProperty, defaulting to one-way binding, with a CLR wrapper. The
 * wrapper's setter returns early when the new value equals the current one. Otherwise it stores
 * the value and raises a change notification under the property's own name.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ControlBar.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlItemView : ContentView
    {
        public ControlItemView ()
        {
            // Loads the compiled XAML layout, so code that touches the view's XAML-defined
            // children must run after this call.
            InitializeComponent ();
        }

        /// <summary>
        /// The default is null, so a new item has no command until one is bound or assigned.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create (
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(ControlItemView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            // Bindings and direct SetValue calls go straight to the BindableProperty and skip this
            // setter, so the early return only filters assignments made through the CLR property.
            set
            {
                // The static object.Equals accepts null on either side, and otherwise defers to
                // the command's own Equals.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                // With no argument, the caller member name supplies "Command" as the property
                // name.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default is the empty string rather than null, so readers get "" before any
        /// assignment.
        /// </summary>
        public static BindableProperty IconProperty = BindableProperty.Create (
            propertyName: "Icon",
            returnType: typeof(string),
            declaringType: typeof(ControlItemView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "Play" to "play" still
                // counts as a change.
                if (string.Equals(Icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsActiveProperty = BindableProperty.Create (
            propertyName: "IsActive",
            returnType: typeof(bool),
            declaringType: typeof(ControlItemView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);
        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set
            {
                if (IsActive == value)
                {
                    return;
                }

                SetValue(IsActiveProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nothing shown ties this flag to IsActive, so both can be true at once.
        /// </summary>
        public static BindableProperty IsDisabledProperty = BindableProperty.Create (
            propertyName: "IsDisabled",
            returnType: typeof(bool),
            declaringType: typeof(ControlItemView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);
        public bool IsDisabled
        {
            get => (bool)GetValue(IsDisabledProperty);
            set
            {
                if (IsDisabled == value)
                {
                    return;
                }

                SetValue(IsDisabledProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty TextProperty = BindableProperty.Create (
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(ControlItemView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty CommandParameterProperty = BindableProperty.Create (
            propertyName: "CommandParameter",
            returnType: typeof(object),
            declaringType: typeof(ControlItemView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                // Boxed values compare by value here, so assigning the int 5 twice skips the
                // second store.
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
