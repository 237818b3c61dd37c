/*
 * A Xamarin.Forms view built from compiled XAML that exposes a disabled flag, an integer Min/Max
 * range and a command as bindable properties. Each CLR setter returns early when the value is
 * unchanged, otherwise stores it with SetValue and raises a change notice named after the
 * property. Bindings write through SetValue directly and skip these setters.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ControlBar.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorRangeView : ContentView
    {
        public ColorRangeView()
        {
            // Loads the compiled XAML layout declared for this view.
            InitializeComponent();
        }


        #region IsDisabled
        /// <summary>
        /// One-way by default: the view reads this flag from its source and never pushes it back.
        /// </summary>
        public static BindableProperty IsDisabledProperty = BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(ColorRangeView), false, BindingMode.OneWay);

        public bool IsDisabled
        {
            get => (bool)GetValue(IsDisabledProperty);
            set
            {
                if (IsDisabled == value) return;

                SetValue(IsDisabledProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion


        #region Max
        /// <summary>
        /// Defaults to int.MaxValue, so the range is open-ended until bound. It is two-way, so
        /// edits made in the view flow back to the source.
        /// </summary>
        public static BindableProperty MaxProperty = BindableProperty.Create(nameof(Max), typeof(int), typeof(ColorRangeView), int.MaxValue, defaultBindingMode: BindingMode.TwoWay);

        public int Max
        {
            get => (int)GetValue(MaxProperty);
            set
            {
                if (Max == value) return;

                SetValue(MaxProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion


        #region Min
        /// <summary>
        /// Starts at 0. Min and Max are stored separately and are not clamped against each other
        /// here.
        /// </summary>
        public static BindableProperty MinProperty = BindableProperty.Create(nameof(Min), typeof(int), typeof(ColorRangeView), 0, defaultBindingMode: BindingMode.TwoWay);

        public int Min
        {
            get => (int)GetValue(MinProperty);
            set
            {
                if (Min == value) return;

                SetValue(MinProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion


        #region UnfocusedCommand
        public static BindableProperty UnfocusedCommandProperty = BindableProperty.Create(nameof(UnfocusedCommand), typeof(ICommand), typeof(ColorRangeView), null, BindingMode.OneWay);

        public ICommand UnfocusedCommand
        {
            get => (ICommand)GetValue(UnfocusedCommandProperty);
            set
            {
                // The static Equals copes with a null current or new command, so setting null
                // twice is ignored.
                if (Equals(UnfocusedCommand, value)) return;

                SetValue(UnfocusedCommandProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
