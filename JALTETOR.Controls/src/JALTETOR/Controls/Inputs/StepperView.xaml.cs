/*
 * A numeric stepper that moves Value between Min and Max in increments of Step when its decrease
 * and increase click handlers run. Every bindable property binds two-way by default, so a click
 * writes the new Value back to the bound source. The handlers and the enabled flags do the same
 * decimal arithmetic, so each flag and the click it guards agree on the stepped result. After a
 * click changes Value, ValueChangedCommand runs with the new value; Value changes that come from a
 * binding never run it.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Inputs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepperView : ContentView
    {
        /// <summary>
        /// With the default of double.MaxValue, the increase flag stays true for any Value that
        /// fits in decimal, so there is no upper limit until Max is set.
        /// </summary>
        public static readonly BindableProperty MaxProperty = BindableProperty.Create(
            "Max",
            typeof(double),
            typeof(StepperView),
            double.MaxValue,
            BindingMode.TwoWay,
            propertyChanged: OnLimitsChanged);

        public double Max
        {
            get => (double) GetValue(MaxProperty);
            set
            {
                // An equal value returns early, so the change notifications below are not raised
                // again.
                if (Max == value) return;

                SetValue(MaxProperty, value);
                OnPropertyChanged(nameof(IsIncreaseButtonEnabled));
                OnPropertyChanged(nameof(Max));
            }
        }

        public static readonly BindableProperty MinProperty = BindableProperty.Create(
            "Min",
            typeof(double),
            typeof(StepperView),
            0.0,
            BindingMode.TwoWay,
            propertyChanged: OnLimitsChanged);

        public double Min
        {
            get => (double) GetValue(MinProperty);
            set
            {
                if (Min == value) return;

                SetValue(MinProperty, value);
                OnPropertyChanged(nameof(IsDecreaseButtonEnabled));
                OnPropertyChanged(nameof(Min));
            }
        }

        /// <summary>
        /// Step and Value are cast to decimal, so they must stay within decimal's range of about
        /// ±7.9e28, or the cast throws OverflowException.
        /// </summary>
        public static readonly BindableProperty StepProperty = BindableProperty.Create(
            "Step",
            typeof(double),
            typeof(StepperView),
            0.1,
            BindingMode.TwoWay,
            propertyChanged: OnLimitsChanged);

        public double Step
        {
            get => (double) GetValue(StepProperty);
            set
            {
                if (Step == value) return;

                SetValue(StepProperty, value);
                OnPropertyChanged(nameof(IsDecreaseButtonEnabled));
                OnPropertyChanged(nameof(IsIncreaseButtonEnabled));
                OnPropertyChanged(nameof(Step));
            }
        }

        public static readonly BindableProperty ValueChangedCommandProperty = BindableProperty.Create(
            "ValueChangedCommand",
            typeof(ICommand),
            typeof(StepperView),
            default(ICommand),
            BindingMode.TwoWay);

        /// <summary>
        /// There is no change callback, so swapping the command leaves the enabled flags as they
        /// are.
        /// </summary>
        public ICommand ValueChangedCommand
        {
            get => (ICommand) GetValue(ValueChangedCommandProperty);
            set
            {
                if (Equals(ValueChangedCommand, value)) return;

                SetValue(ValueChangedCommandProperty, value);
                OnPropertyChanged(nameof(ValueChangedCommand));
            }
        }

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            "Value",
            typeof(double),
            typeof(StepperView),
            0.0,
            BindingMode.TwoWay,
            propertyChanged: OnLimitsChanged);

        public double Value
        {
            get => (double) GetValue(ValueProperty);
            set
            {
                if (Value == value) return;

                // The enabled flags are computed; OnLimitsChanged re-announces them for this setter,
                // a binding and a direct SetValue on ValueProperty alike.
                SetValue(ValueProperty, value);
                OnPropertyChanged(nameof(Value));
            }
        }

        public StepperView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-announces both enabled flags when Value, Min, Max or Step change by any path.
        /// </summary>
        private static void OnLimitsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stepper = (StepperView) bindable;
            stepper.OnPropertyChanged(nameof(IsDecreaseButtonEnabled));
            stepper.OnPropertyChanged(nameof(IsIncreaseButtonEnabled));
        }

        /// <summary>
        /// For example, Value 0.3, Step 0.1 and Min 0 give 0.2, so minus stays enabled. At Value
        /// 0.1 the result is 0, which equals Min and is still allowed.
        /// </summary>
        public bool IsDecreaseButtonEnabled => (double) ((decimal) Value - (decimal) Step) >= Min;

        /// <summary>
        /// The step is added as decimals, so repeated steps do not drift: 0.2 + 0.1 gives 0.3, not
        /// the double sum 0.30000000000000004, which is above a Max of 0.3 and would disable plus.
        /// </summary>
        public bool IsIncreaseButtonEnabled => (double) ((decimal) Value + (decimal) Step) <= Max;

        private void DecreaseValueButton_OnClicked(object sender, EventArgs e)
        {
            // The check is on the current Value, not the stepped one. At or below Min, neither
            // Value nor the command is touched.
            if (Value <= Min) return;

            // Going through decimal makes 0.3 minus 0.1 exactly 0.2, not the double result
            // 0.19999999999999998.
            Value = (double) ((decimal) Value - (decimal) Step);
            // CanExecute gets the same new Value that Execute receives, so a command can refuse
            // particular values.
            if (ValueChangedCommand != null && ValueChangedCommand.CanExecute(Value))
            {
                ValueChangedCommand.Execute(Value);
            }
        }

        private void IncreaseValueButton_OnClicked(object sender, EventArgs e)
        {
            // This mirrors the decrease guard: once Value is at or above Max, nothing happens.
            if (Value >= Max) return;

            Value = (double) ((decimal) Value + (decimal) Step);

            // This runs after the setter, so Value's notifications and the refreshed enabled flags
            // are raised before the command executes.
            if (ValueChangedCommand != null && ValueChangedCommand.CanExecute(Value))
            {
                ValueChangedCommand.Execute(Value);
            }
        }
    }
}
