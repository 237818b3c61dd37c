/*
 * A numeric input that pairs a slider with a text entry and keeps both showing one value, which is
 * held in a private backing field and mirrored into a bindable property. Values from the bindable
 * property, from the Value setter or from the entry all pass through HandleNewValue. For integers
 * it truncates and snaps to IntegerStep; for decimals it snaps to DecimalStep and
 * DecimalPrecision; it then clamps to Min and Max and runs a caller-supplied action that updates
 * the controls. Entry text is parsed by a NumericEntryEffect found in the entry's effects, whose
 * providers read the current type, bounds and empty-entry value on every call. Accepted changes
 * from the entry or the Value setter invoke ValueChangedCommand with the value converted to
 * ValueType.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using JALTETOR.Controls.Effects;
using JALTETOR.Utils.Extensions.Types;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Inputs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderView : ContentView
    {
        /// <summary>
        /// Defaults to double.MaxValue, so when no Max is set only Min limits the range. Both
        /// bounds are read on every validation and clamp.
        /// </summary>
        public static readonly BindableProperty MaxProperty =
            BindableProperty.Create(nameof(Max), typeof(double), typeof(SliderView), double.MaxValue,
                BindingMode.OneWay);
        
        /// <summary>
        /// Min defaults to 0, so negative values are refused by validation and clamped up unless
        /// Min is lowered.
        /// </summary>
        public static readonly BindableProperty MinProperty =
            BindableProperty.Create(nameof(Min), typeof(double), typeof(SliderView), 0.0,
                BindingMode.OneWay);
        
        /// <summary>
        /// Null by default, and handed to the entry effect as the value for an empty entry through
        /// the provider set in the constructor.
        /// </summary>
        public static readonly BindableProperty EmptyEntryValueToUseProperty =
            BindableProperty.Create(nameof(EmptyEntryValueToUse), typeof(double?), typeof(SliderView), default(double?),
                BindingMode.OneWay);

        public static readonly BindableProperty UseMinValueAsEmptyEntryValueProperty =
            BindableProperty.Create(nameof(UseMinValueAsEmptyEntryValue), typeof(bool), typeof(SliderView), false,
                BindingMode.OneWay);
        
        /// <summary>
        /// The number of fractional digits that decimal values are rounded to during snapping, in
        /// the small-change check and in the entry text.
        /// </summary>
        public static readonly BindableProperty DecimalPrecisionProperty =
            BindableProperty.Create(nameof(DecimalPrecision), typeof(uint), typeof(SliderView), 1u,
                BindingMode.OneWay);

        /// <summary>
        /// The default step of 0.1 is also the threshold below which a decimal change is ignored in
        /// HandleNewValue.
        /// </summary>
        public static readonly BindableProperty

            DecimalStepProperty =
                BindableProperty.Create(nameof(DecimalStep), typeof(double), typeof(SliderView), 0.1,
                    BindingMode.OneWay);

        /// <summary>
        /// Integer values are truncated toward zero onto a multiple of this step.
        /// </summary>
        public static readonly BindableProperty IntegerStepProperty =
            BindableProperty.Create(nameof(IntegerStep), typeof(uint), typeof(SliderView), 1u,
                BindingMode.OneWay);

        /// <summary>
        /// Invoked from the Value setter and from committed entry edits, but not when a binding
        /// changes ValueProperty.
        /// </summary>
        public static readonly BindableProperty ValueChangedCommandProperty =
            BindableProperty.Create(nameof(ValueChangedCommand), typeof(ICommand), typeof(SliderView), null,
                BindingMode.OneWay);

        /// <summary>
        /// Shared by the ValueTypeProperty default and the constructor, so a new view starts as an
        /// integer slider.
        /// </summary>
        private static readonly Type _defaultValueType = typeof(int);

        public static BindableProperty ValueTypeProperty =
            BindableProperty.Create(nameof(ValueType), typeof(Type), typeof(SliderView), _defaultValueType,
                BindingMode.OneWay, validateValue: (bindable, value) =>
                {
                    var valueType = (Type) value;
                    // Only types the IsNumeric extension accepts can be assigned, and
                    // HandleNewValue and SetEntryToLastOkValue further require an integer or
                    // decimal type.
                    return valueType.IsNumeric();
                });
        
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(SliderView), 0.0,
                BindingMode.OneWay,
                validateValue: (bindable, value) =>
                {
                    // Accepts only values within the current Min and Max, inclusive. If the
                    // bindable is not a SliderView or the value is not a boxed double, the cast
                    // throws and the value is refused.
                    try
                    {
                        var thisObject = (SliderView) bindable;

                        var parsedValue = (double) value;

                        return parsedValue >= thisObject.Min && parsedValue <= thisObject.Max;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                },
                propertyChanged: (bindable, value, newValue) =>
                {
                    try
                    {
                        var thisObject = (SliderView) bindable;

                        var parsedValue = (double) newValue;

                        // Values bound into ValueProperty go through the same snapping and
                        // clamping, then update the backing field, the slider and the entry.
                        thisObject.HandleNewValue(parsedValue, valueToSet =>
                        {
                            thisObject._value = valueToSet;
                            thisObject.Slider.Value = valueToSet;
                            thisObject.Entry.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
                        });
                    }
                    catch (Exception e)
                    {
                    }
                });

        /// <summary>
        /// The backing store of Value, which only the _value setter writes.
        /// </summary>
        private double _currentValue;
        
        /// <summary>
        /// Value's getter reads this wrapper rather than ValueProperty, so Value reflects the last
        /// processed value even when the bindable property holds something else.
        /// </summary>
        private double _value
        {
            get => _currentValue;
            set
            {
                // An exact equality guard, so assigning the same double again raises no
                // notifications.
                if(_currentValue == value)
                    return;
                _currentValue = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(_value));
            }
        }

        /// <summary>
        /// Assigned once in the constructor and used to parse the entry text.
        /// </summary>
        private readonly NumericEntryEffect _numericEntryEffect;
        public double Max
        {
            get => (double) GetValue(MaxProperty);
            set
            {
                if(Max == value)
                    return;
                SetValue(MaxProperty, value);
                OnPropertyChanged(nameof(Max));
            }
        }
        public double Min
        {
            get => (double) GetValue(MinProperty);
            set
            {
                if(Min == value)
                    return;
                SetValue(MinProperty, value);
                OnPropertyChanged(nameof(Min));
            }
        }
        public double? EmptyEntryValueToUse
        {
            get => (double?) GetValue(EmptyEntryValueToUseProperty);
            set
            {
                if(double.Equals(EmptyEntryValueToUse, value))
                    return;
                SetValue(EmptyEntryValueToUseProperty, value);
                OnPropertyChanged(nameof(EmptyEntryValueToUse));
            }
        }
        public bool UseMinValueAsEmptyEntryValue
        {
            get => (bool) GetValue(UseMinValueAsEmptyEntryValueProperty);
            set
            {
                if(UseMinValueAsEmptyEntryValue == value)
                    return;
                SetValue(UseMinValueAsEmptyEntryValueProperty, value);
                OnPropertyChanged(nameof(UseMinValueAsEmptyEntryValue));
            }
        }
        public uint DecimalPrecision
        {
            get => (uint) GetValue(DecimalPrecisionProperty);
            set
            {
                if(DecimalPrecision == value)
                    return;
                SetValue(DecimalPrecisionProperty, value);
                OnPropertyChanged(nameof(DecimalPrecision));
            }
        }
        public double DecimalStep
        {
            get => (double) GetValue(DecimalStepProperty);
            set
            {
                if(DecimalStep == value)
                    return;
                SetValue(DecimalStepProperty, value);
                OnPropertyChanged(nameof(DecimalStep));
            }
        }
        public uint IntegerStep
        {
            get => (uint) GetValue(IntegerStepProperty);
            set
            {
                if(IntegerStep == value)
                    return;
                SetValue(IntegerStepProperty, value);
                OnPropertyChanged(nameof(IntegerStep));
            }
        }
        public ICommand ValueChangedCommand
        {
            get => (ICommand) GetValue(ValueChangedCommandProperty);
            set
            {
                if(Equals(ValueChangedCommand, value))
                    return;
                SetValue(ValueChangedCommandProperty, value);
                OnPropertyChanged(nameof(ValueChangedCommand));
            }
        }

        public Type ValueType
        {
            get => (Type) GetValue(ValueTypeProperty);
            set
            {
                if(ValueType == value)
                    return;
                SetValue(ValueTypeProperty, value);
                OnPropertyChanged(nameof(ValueType));
            }
        }
        
        public double Value
        {
            get => _value;
            set
            {
                // An exact comparison against the current value, so assigning the current value
                // skips snapping and the command.
                if(Value == value)
                    return;

                // The action may not run: in decimal mode a snapped value within DecimalStep of
                // the current one is dropped, yet the Value notification below still fires.
                HandleNewValue(value, valueToSet =>
                {
                    _value = valueToSet;
                    // ValueProperty follows the user's value, so a bound source that sets its
                    // earlier value again reaches propertyChanged.
                    SetValue(ValueProperty, valueToSet);
                    // The entry shows the full culture-formatted double, not rounded to
                    // DecimalPrecision as SetEntryToLastOkValue does.
                    Entry.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
                    CallValueChangedCommand();
                });
                
                OnPropertyChanged(nameof(Value));
            }
        }

        public SliderView()
        {
            // Must run first, because Entry and its effects are created by the XAML.
            InitializeComponent();
            ValueType = _defaultValueType;
            // First throws if the entry's effects hold no NumericEntryEffect, so the XAML must
            // attach one.
            _numericEntryEffect = (NumericEntryEffect) Entry.Effects.First(x => x is NumericEntryEffect);
            // The providers are lambdas, so the effect sees the property values current at each
            // parse rather than those at construction.
            _numericEntryEffect.ValueTypeProvider = () => ValueType;
            _numericEntryEffect.MinProvider = () => Min;
            _numericEntryEffect.MaxProvider = () => Max;
            // UseMinValueAsEmptyEntryValue takes priority, so EmptyEntryValueToUse is used only
            // when that flag is false.
            _numericEntryEffect.EmptyValueProvider = () =>
                UseMinValueAsEmptyEntryValue ? Min : EmptyEntryValueToUse;
            // Value is 0.0 here, so the entry starts out showing zero formatted for the current UI
            // culture.
            Entry.Text = Value.ToString(Thread.CurrentThread.CurrentUICulture);
        }
        
        /// <summary>
        /// Leaving the entry commits its text the same way that completing it does.
        /// </summary>
        private void SliderEntry_OnUnfocused(object sender, FocusEventArgs e)
        {
            // A null result means the effect did not accept the text; the entry is then reset and
            // Value stays unchanged.
            var parsedValue = _numericEntryEffect.TryParseInRange(Entry.Text);
            if (parsedValue == null)
            {
                SetEntryToLastOkValue();
                return;
            }

            HandleNewOkEntryValue(parsedValue.Value);
        }
        
        private void SliderEntry_OnCompleted(object sender, EventArgs e)
        {
            // The same handling as on unfocus.
            var parsedValue = _numericEntryEffect.TryParseInRange(Entry.Text);
            if (parsedValue == null)
            {
                SetEntryToLastOkValue();
                return;
            }

            HandleNewOkEntryValue(parsedValue.Value);
        }

        private void SetEntryToLastOkValue()
        {
            // Rewrites the entry from Value. For integer types the int cast truncates toward zero,
            // so 7.9 shows as 7.
            if (ValueType.IsInteger())
            {
                var valueToSet = (int) Value;
                Entry.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
            }
            else if (ValueType.IsDecimal())
            {
                // Math.Round with no mode rounds midpoints to even, unlike the away-from-zero
                // rounding in HandleNewValue, so with precision 1 the value 2.25 shows as 2.2.
                var valueToSet = Math.Round(Value, (int) DecimalPrecision);
                Entry.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
            }
            else
                throw new Exception($"Value type = {ValueType} not supported");
        }

        /// <summary>
        /// Assigning _value before Value makes the Value setter return early, so the command runs
        /// exactly once, from this action. The entry then shows Value, the snapped value or, when
        /// the typed one snapped back onto it, the unchanged one.
        /// </summary>
        private void HandleNewOkEntryValue(double parsedValue)
        {
            // SetValue inside the action can fire ValueProperty's propertyChanged, which passes
            // the value through HandleNewValue again with _value already equal to it.
            HandleNewValue(parsedValue, valueToSet =>
            {
                _value = valueToSet;
                SetValue(ValueProperty, valueToSet);
                Value = valueToSet;
                Slider.Value = valueToSet;
                CallValueChangedCommand();
            });
            // Runs even when HandleNewValue dropped the value, so a rejected or too-small edit
            // reverts the entry to the current Value.
            SetEntryToLastOkValue();
        }

        private void HandleNewValue(double parsedValue, Action<double> setNewValueAction)
        {
            // Only integer and decimal ValueTypes are handled, and any other numeric type throws.
            if (ValueType.IsInteger())
            {
                // The cast truncates toward zero, and the step snap below divides with truncation
                // too: with IntegerStep 5, 13.7 gives 13 and then 10, and -7 gives -5.
                var valueToSet = (int) parsedValue;
                // Unlike the decimal branch, this path has no small-change check, so the action
                // runs even when the result equals the current value.
                if (valueToSet % IntegerStep != 0)
                    valueToSet = (valueToSet / (int) IntegerStep) * (int) IntegerStep;
                // A Min off the step grid (Min 3, step 2: 3 snaps to 2) keeps the value at Min.
                setNewValueAction(Math.Min(Math.Max(valueToSet, Min), Max));
            }
            else if (ValueType.IsDecimal())
            {
                // Snaps to the nearest multiple of DecimalStep, with midpoints rounded away from
                // zero, then to DecimalPrecision digits; for example with step 0.5 2.3 becomes
                // round(4.6)*0.5 = 2.5, with step 0.1 and precision 1 it stays 2.3.
                var valueToSet = Math.Round(Math.Round(parsedValue / DecimalStep, MidpointRounding.AwayFromZero) * DecimalStep,
                    (int) DecimalPrecision, MidpointRounding.AwayFromZero);
                // A bound off the step grid (Max 2.3, step 0.5: 2.3 snaps to 2.5) keeps the value at it.
                valueToSet = Math.Min(Math.Max(valueToSet, Min), Max);
                // A snapped value closer to the current value than DecimalStep (at DecimalPrecision,
                // so 2.3 - 2.2 counts as 0.1) is dropped and the action never runs, so with the
                // default step of 0.1 a result equal to the current value changes nothing.
                if (Math.Round(Math.Abs(_value - valueToSet), (int) DecimalPrecision) < DecimalStep)
                {
                    return;
                }
                // Reached only when the change is at least one DecimalStep after rounding, so the
                // action receives a value on the step grid or at a bound.
                setNewValueAction(valueToSet);
            }
            else
                throw new Exception($"Value type = {ValueType} not supported");
        }

        private void CallValueChangedCommand()
        {
            // ConvertToNumeric turns the double into ValueType before it is handed to the command.
            var parameter = Value.ConvertToNumeric(ValueType);
            // A null command or a false CanExecute skips execution.
            if (ValueChangedCommand?.CanExecute(parameter) == true)
            {
                ValueChangedCommand?.Execute(parameter);
            }
        }

    }
}
