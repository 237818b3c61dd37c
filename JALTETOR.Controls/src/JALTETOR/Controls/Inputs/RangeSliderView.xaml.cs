/*
 * Implements a two-thumb range slider with a numeric entry for each end, built around four
 * bindable bounds: Min, LowerValue, UpperValue and Max. When Min or Max moves onto or past the
 * values inside it, its change handler pushes those values aside by whole steps. During these
 * multi-bound updates the shared _busy flag is raised, so nested writes skip clamping and the
 * opposite bound handler returns at once. Lower and upper changes, whether they come from a slider
 * thumb, an entry or a binding, pass through HandleNewValue. It drops moves smaller than a step,
 * truncates or rounds to ValueType, and updates the backing field, the slider and the entry text;
 * changes from the thumbs and entries then invoke a command caller.
 */
using System;
using System.Diagnostics;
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
    public partial class RangeSliderView
    {
        #region static members

        #region default values

        /// <summary>
        /// Static initializers run in textual order, so each default below can read the ones above
        /// it, giving min 0, lower 0, max 1 and upper 1. The same values seed _upperValueField and
        /// the entry texts in SetInitialEntryValues.
        /// </summary>
        private static readonly Type _defaultValueType = typeof(int);
        private static double _defaultMinValue = 0;
        private static double _defaultLowerValue = _defaultMinValue;
        private static double _defaultMaxValue = _defaultMinValue + 1;
        private static double _defaultUpperValue = _defaultMinValue + 1;

        #endregion

        #region Max

        /// <summary>
        /// Max is one-way bound, and its handler runs after the new value is stored, so Max already
        /// equals newValue inside it. Three cases are tried in order: the new Max is at or below
        /// Min or within a step of it; then the same test against LowerValue; then against
        /// UpperValue. A Max at least one step above UpperValue leaves the other bounds alone.
        /// </summary>
        public static readonly BindableProperty MaxProperty = BindableProperty.Create(
            nameof(Max),
            typeof(double),
            typeof(RangeSliderView),
            _defaultMaxValue,
            BindingMode.OneWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var thisObject = (RangeSliderView) bindable;
                // While _busy is set, this handler is being re-entered from a Min change (or from
                // itself) and must not adjust the bounds again. Without this return, Min and Max
                // would keep pushing each other.
                if (thisObject._busy)
                {
                    return;
                }
                if (thisObject.ValueType.IsDecimal())
                {
                    var maxValue = (double) newValue;
                    // First case, with step 0.1, Lower 0.5 and Upper 0.8: a new Max of 0 is not
                    // above Min 0. Upper becomes 0, Lower about -0.1 and Min about -0.2, so the
                    // bounds keep one step between each.
                    if (!(maxValue > thisObject.Min) || Math.Abs(maxValue - thisObject.Min) < thisObject.DecimalStep)
                    {
                        // _busy is raised before any write so the LowerValue/UpperValue clamps
                        // against the old bounds are skipped. It also stops the Min handler from
                        // reacting to the Min set below.
                        thisObject._busy = true;
                        //UpdateUpperValue 
                        thisObject.UpperValue = maxValue;
                        //UpdateLowerValue
                        thisObject.LowerValue = maxValue - thisObject.DecimalStep;
                        //UpdateMinValue
                        thisObject.Min = maxValue - 2 * thisObject.DecimalStep;

                        thisObject._busy = false;
                        return;
                    }

                    // Second case: Max landed on or just above LowerValue but still clear of Min.
                    // Lower is placed one step under the new Max.
                    if (!(maxValue > thisObject.LowerValue) || Math.Abs(maxValue - thisObject.LowerValue) < thisObject.DecimalStep)
                    {
                        thisObject._busy = true;
                        //UpdateUpperValue 
                        thisObject.UpperValue = maxValue;
                        //UpdateLowerValue
                        thisObject.LowerValue = maxValue - thisObject.DecimalStep;
                        // Min only moves when it now sits within a step of the new LowerValue. For
                        // example, with step 0.1 and Min 0, a new Max of 0.5 gives Lower 0.4, so
                        // Min stays 0.
                        if (Math.Abs(thisObject.Min - thisObject.LowerValue) < thisObject.DecimalStep)
                        {
                            //UpdateMinValue
                            thisObject.Min = thisObject.LowerValue - thisObject.DecimalStep;

                        }

                        thisObject._busy = false;
                        return;
                    }

                    // Third case: only UpperValue is squeezed by the new Max. LowerValue and then
                    // Min follow only while each is within a step of the value above it.
                    if (!(maxValue > thisObject.UpperValue) || Math.Abs(maxValue - thisObject.UpperValue) < thisObject.DecimalStep)
                    {
                        thisObject._busy = true;
                        //UpdateUpperValue 
                        thisObject.UpperValue = maxValue;
                        if (Math.Abs(thisObject.UpperValue - thisObject.LowerValue) < thisObject.DecimalStep)
                        {
                            // UpdateLowerValue
                            thisObject.LowerValue = thisObject.UpperValue - thisObject.DecimalStep;
                            if (Math.Abs(thisObject.Min - thisObject.LowerValue) < thisObject.DecimalStep)
                            {
                                //Update min
                                thisObject.Min = thisObject.LowerValue - thisObject.DecimalStep;
                            }
                        }

                        thisObject._busy = false;
                        return;
                    }

                    //other values
                    thisObject._busy = false;
                }
                // Integer types run the same three cases as an else-if chain measured in
                // IntegerStep. A ValueType that counts as neither integer nor decimal changes
                // nothing here.
                if (thisObject.ValueType.IsInteger())
                {
                    var maxValue = (double) newValue;
                    // Example with IntegerStep 1, Min 0, Lower 2 and Upper 8: a new Max of 0 sets
                    // Upper 0, Lower -1 and Min -2. The Min handler sees _busy and returns without
                    // reacting.
                    if (!(maxValue > thisObject.Min) || Math.Abs(maxValue - thisObject.Min) < thisObject.IntegerStep)
                    {
                        thisObject._busy = true;
                        //UpdateUpperValue 
                        thisObject.UpperValue = maxValue;
                        //UpdateLowerValue
                        thisObject.LowerValue = maxValue - thisObject.IntegerStep;
                        //UpdateMinValue
                        thisObject.Min = maxValue - 2 * thisObject.IntegerStep;

                        thisObject._busy = false;
                    }
                    else if (!(maxValue > thisObject.LowerValue) || Math.Abs(maxValue - thisObject.LowerValue) < thisObject.IntegerStep)
                    {
                        thisObject._busy = true;
                        //UpdateUpperValue 
                        thisObject.UpperValue = maxValue;
                        //UpdateLowerValue
                        thisObject.LowerValue = maxValue - thisObject.IntegerStep;
                        if (Math.Abs(thisObject.Min - thisObject.LowerValue) < thisObject.IntegerStep)
                        {
                            //UpdateMinValue
                            thisObject.Min = thisObject.LowerValue - thisObject.IntegerStep;
                        }

                        thisObject._busy = false;
                    }
                    else if (!(maxValue > thisObject.UpperValue) || Math.Abs(maxValue - thisObject.UpperValue) < thisObject.IntegerStep)
                    {
                        thisObject._busy = true;
                        //UpdateUpperValue 
                        thisObject.UpperValue = maxValue;
                        if (Math.Abs(thisObject.UpperValue - thisObject.LowerValue) < thisObject.IntegerStep)
                        {
                            // UpdateLowerValue
                            thisObject.LowerValue = thisObject.UpperValue - thisObject.IntegerStep;
                            if (Math.Abs(thisObject.Min - thisObject.LowerValue) < thisObject.IntegerStep)
                            {
                                //Update min
                                thisObject.Min = thisObject.LowerValue - thisObject.IntegerStep;
                            }
                        }

                        thisObject._busy = false;
                    }
                    else //other values
                    {
                        thisObject._busy = false;
                    }
                }
            });

        /// <summary>
        /// The setter returns on exact double equality, so reassigning the current value does not
        /// go through SetValue.
        /// </summary>
        public double Max
        {
            get => (double) GetValue(MaxProperty);
            set
            {
                if (Max == value)
                {
                    return;
                }

                SetValue(MaxProperty, value);
                OnPropertyChanged(nameof(Max));
            }
        }

        #endregion

        #region Min

        /// <summary>
        /// Min is the mirror image of Max: a new Min on or above Max, UpperValue or LowerValue, or
        /// within a step of one, pushes that value and those above it upward. For example, with
        /// step 1, Lower 2, Upper 8 and Max 10, a new Min of 9 misses the first case because |9 -
        /// 10| = 1. It hits the second case, so Lower becomes 9 and Upper 10. Max is then less than
        /// a step above Upper, so it becomes 11.
        /// </summary>
        public static readonly BindableProperty MinProperty = BindableProperty.Create(
            nameof(Min),
            typeof(double),
            typeof(RangeSliderView),
            _defaultMinValue,
            BindingMode.OneWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var thisObject = (RangeSliderView) bindable;
                if (thisObject._busy)
                {
                    return;
                }
                if (thisObject.ValueType.IsDecimal())
                {
                    var minValue = (double) newValue;
                    if (!(minValue < thisObject.Max) || Math.Abs(minValue - thisObject.Max) < thisObject.DecimalStep)
                    {
                        thisObject._busy = true;
                        thisObject.LowerValue = minValue;
                        thisObject.UpperValue = minValue + thisObject.DecimalStep;
                        // This write happens while _busy is set, so the Max handler returns at its
                        // guard instead of pushing Min back down.
                        thisObject.Max = minValue + 2 * thisObject.DecimalStep;

                        thisObject._busy = false;
                        return;
                    }

                    if (!(minValue < thisObject.UpperValue) || Math.Abs(minValue - thisObject.UpperValue) < thisObject.DecimalStep)
                    {
                        thisObject._busy = true;
                        thisObject.LowerValue = minValue;
                        thisObject.UpperValue = minValue + thisObject.DecimalStep;
                        if (Math.Abs(thisObject.Max - thisObject.UpperValue) < thisObject.DecimalStep)
                        {
                            thisObject.Max = thisObject.UpperValue + thisObject.DecimalStep;
                        }

                        thisObject._busy = false;
                        return;
                    }

                    // Third case: only LowerValue is raised. UpperValue and Max follow only while
                    // each sits within a step of the value below it.
                    if (!(minValue < thisObject.LowerValue) || Math.Abs(minValue - thisObject.LowerValue) < thisObject.DecimalStep)
                    {
                        thisObject._busy = true;
                        thisObject.LowerValue = minValue;
                        if (Math.Abs(thisObject.UpperValue - thisObject.LowerValue) < thisObject.DecimalStep)
                        {
                            thisObject.UpperValue = thisObject.LowerValue + thisObject.DecimalStep;
                            if (Math.Abs(thisObject.Max - thisObject.UpperValue) < thisObject.DecimalStep)
                            {
                                thisObject.Max = thisObject.UpperValue + thisObject.DecimalStep;
                            }
                        }

                        thisObject._busy = false;
                        return;
                    }

                    //other vlaues
                    thisObject._busy = false;
                }
                // Integer branch of the same three cases, chained with else-if and measured in
                // IntegerStep.
                if (thisObject.ValueType.IsInteger())
                {
                    var minValue = (double) newValue;
                    if (!(minValue < thisObject.Max) || Math.Abs(minValue - thisObject.Max) < thisObject.IntegerStep)
                    {
                        thisObject._busy = true;
                        thisObject.LowerValue = minValue;
                        thisObject.UpperValue = minValue + thisObject.IntegerStep;
                        thisObject.Max = minValue + 2 * thisObject.IntegerStep;

                        thisObject._busy = false;
                    }
                    else if (!(minValue < thisObject.UpperValue) || Math.Abs(minValue - thisObject.UpperValue) < thisObject.IntegerStep)
                    {
                        thisObject._busy = true;
                        thisObject.LowerValue = minValue;
                        thisObject.UpperValue = minValue + thisObject.IntegerStep;
                        if (Math.Abs(thisObject.Max - thisObject.UpperValue) < thisObject.IntegerStep)
                        {
                            thisObject.Max = thisObject.UpperValue + thisObject.IntegerStep;
                        }

                        thisObject._busy = false;
                    }
                    else if (!(minValue < thisObject.LowerValue) || Math.Abs(minValue - thisObject.LowerValue) < thisObject.IntegerStep)
                    {
                        thisObject._busy = true;
                        thisObject.LowerValue = minValue;
                        if (Math.Abs(thisObject.UpperValue - thisObject.LowerValue) < thisObject.IntegerStep)
                        {
                            thisObject.UpperValue = thisObject.LowerValue + thisObject.IntegerStep;
                            if (Math.Abs(thisObject.Max - thisObject.UpperValue) < thisObject.IntegerStep)
                            {
                                thisObject.Max = thisObject.UpperValue + thisObject.IntegerStep;
                            }
                        }

                        thisObject._busy = false;
                    }
                    else //other values
                    {
                        thisObject._busy = false;
                    }
                }
            });

        public double Min
        {
            get => (double) GetValue(MinProperty);
            set
            {
                if (Min == value)
                {
                    return;
                }

                SetValue(MinProperty, value);
                OnPropertyChanged(nameof(Min));
            }
        }

        #endregion

        #region DecimalPrecision

        /// <summary>
        /// This is the fractional digit count handed to Math.Round for decimal values in
        /// HandleNewValue, SetEntryToLastOkValue and SetInitialEntryValues. It is cast to int
        /// there, and Math.Round throws for digit counts above 15.
        /// </summary>
        public static readonly BindableProperty DecimalPrecisionProperty = BindableProperty.Create(
            nameof(DecimalPrecision),
            typeof(uint),
            typeof(RangeSliderView),
            1u);

        public uint DecimalPrecision
        {
            get => (uint) GetValue(DecimalPrecisionProperty);
            set
            {
                if (DecimalPrecision.Equals(value))
                {
                    return;
                }

                SetValue(DecimalPrecisionProperty, value);
                OnPropertyChanged(nameof(DecimalPrecision));
            }
        }

        #endregion

        #region DecimalStep

        /// <summary>
        /// The new step is pushed to the slider only while ValueType is decimal, so an integer
        /// slider keeps IntegerStep. The same value is the smallest change HandleNewValue accepts
        /// and the gap the Min/Max handlers leave between bounds.
        /// </summary>
        public static readonly BindableProperty DecimalStepProperty = BindableProperty.Create(
            nameof(DecimalStep),
            typeof(double),
            typeof(RangeSliderView),
            0.1d,
            propertyChanged: (bindable, value, newValue) =>
            {
                var thisObject = (RangeSliderView) bindable;
                if (!thisObject.ValueType.IsDecimal())
                {
                    return;
                }

                thisObject.Slider.StepValue = (double) newValue;
            }
        );

        public double DecimalStep
        {
            get => (double) GetValue(DecimalStepProperty);
            set
            {
                if (DecimalStep == value)
                {
                    return;
                }

                SetValue(DecimalStepProperty, value);
                OnPropertyChanged(nameof(DecimalStep));
            }
        }

        #endregion

        #region IntegerStep

        /// <summary>
        /// validateValue accepts every value. The slider step is updated only while ValueType is an
        /// integer type; otherwise the value is kept for a later ValueType change.
        /// </summary>
        public static readonly BindableProperty IntegerStepProperty = BindableProperty.Create(
            nameof(IntegerStep),
            typeof(uint),
            typeof(RangeSliderView),
            1u,
            validateValue: (bindable, value) =>
                true,
            propertyChanged: (bindable, value, newValue) =>
            {
                var thisObject = (RangeSliderView) bindable;
                if (!thisObject.ValueType.IsInteger())
                {
                    return;
                }

                thisObject.Slider.StepValue = (uint) newValue;
            });

        public uint IntegerStep
        {
            get => (uint) GetValue(IntegerStepProperty);
            set
            {
                if (IntegerStep.Equals(value))
                {
                    return;
                }

                SetValue(IntegerStepProperty, value);
                OnPropertyChanged(nameof(IntegerStep));
            }
        }

        #endregion

        #region ValueType

        /// <summary>
        /// validateValue rejects types that IsNumeric does not accept, and Xamarin.Forms then
        /// throws an ArgumentException from SetValue. On a change, the slider switches to
        /// IntegerStep or DecimalStep to match the new type.
        /// </summary>
        public static BindableProperty ValueTypeProperty = BindableProperty.Create(
            nameof(ValueType),
            typeof(Type),
            typeof(RangeSliderView),
            _defaultValueType,
            BindingMode.OneWay,
            validateValue: (bindable, value) =>
            {
                var valueType = (Type) value;
                return valueType.IsNumeric();
            },
            propertyChanged: (bindable, value, newValue) =>
            {
                var thisObject = (RangeSliderView) bindable;
                var valueType = (Type) newValue;
                thisObject.Slider.StepValue = valueType.IsInteger() ? thisObject.IntegerStep : thisObject.DecimalStep;
            });

        public Type ValueType
        {
            get => (Type) GetValue(ValueTypeProperty);
            set
            {
                if (ValueType == value)
                {
                    return;
                }

                SetValue(ValueTypeProperty, value);
                OnPropertyChanged(nameof(ValueType));
            }
        }

        #endregion

        #region LowerValue

        /// <summary>
        /// LowerValue is two-way bound. Outside _busy, its handler clamps a value below Min or
        /// above UpperValue by assigning the bound, which re-enters this handler with a legal
        /// value. For example, with Min 0, setting -3 becomes 0.
        /// </summary>
        public static readonly BindableProperty LowerValueProperty = BindableProperty.Create(
            nameof(LowerValue),
            typeof(double),
            typeof(RangeSliderView),
            _defaultLowerValue,
            BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                try
                {
                    var thisObject = (RangeSliderView) bindable;
                    var newLowerValue = (double) newValue;

                    //check for correctness
                    if (!thisObject._busy && newLowerValue < thisObject.Min)
                    {
                        thisObject.LowerValue = thisObject.Min;
                        return;
                    }

                    if (!thisObject._busy && newLowerValue > thisObject.UpperValue)
                    {
                        thisObject.LowerValue = thisObject.UpperValue;
                        return;
                    }

                    // HandleNewValue compares against _lowerValue, the last value it applied. When
                    // the change came from the slider or an entry, _lowerValue already holds it,
                    // so the difference is zero and, for any positive step, nothing is written
                    // back to the slider or entry.
                    thisObject.HandleNewValue(thisObject._lowerValue, newLowerValue, valueToSet =>
                    {
                        thisObject._lowerValue = valueToSet;
                        thisObject.Slider.LowerValue = valueToSet;
                        // The entry shows the value HandleNewValue produced, formatted with the
                        // current UI culture.
                        thisObject.EntryLowerValue.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
                    });
                }
                catch (Exception)
                {
                    // ignore
                }
            });

        public double LowerValue
        {
            get => (double) GetValue(LowerValueProperty);
            set
            {
                if (LowerValue == value)
                {
                    return;
                }

                SetValue(LowerValueProperty, value);
                OnPropertyChanged(nameof(LowerValue));
            }
        }

        #endregion

        #region UpperValue

        /// <summary>
        /// UpperValue mirrors LowerValue. Outside _busy, values above Max or below LowerValue are
        /// clamped by re-assignment before HandleNewValue runs against _upperValue.
        /// </summary>
        public static readonly BindableProperty UpperValueProperty = BindableProperty.Create(
            nameof(UpperValue),
            typeof(double),
            typeof(RangeSliderView),
            _defaultUpperValue,
            BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                try
                {
                    var thisObject = (RangeSliderView) bindable;
                    var newUpperValue = (double) newValue;

                    //check for correctness
                    if (!thisObject._busy && newUpperValue > thisObject.Max)
                    {
                        thisObject.UpperValue = thisObject.Max;
                        return;
                    }

                    if (!thisObject._busy && newUpperValue < thisObject.LowerValue)
                    {
                        thisObject.UpperValue = thisObject.LowerValue;
                        return;
                    }

                    // A zero difference from _upperValue means the change already came through the
                    // slider or entry handlers, so it is not echoed back.
                    thisObject.HandleNewValue(thisObject._upperValue, newUpperValue, valueToSet =>
                    {
                        thisObject._upperValue = valueToSet;
                        thisObject.Slider.UpperValue = valueToSet;
                        thisObject.EntryUpperValue.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
                    });
                }
                catch (Exception)
                {
                    // ignore
                }
            });

        public double UpperValue
        {
            get => (double) GetValue(UpperValueProperty);
            set
            {
                if (UpperValue == value)
                {
                    return;
                }

                SetValue(UpperValueProperty, value);
                OnPropertyChanged(nameof(UpperValue));
            }
        }

        #endregion

        #region LowerValueChangedCommand

        /// <summary>
        /// Runs through _lowerValueChangedCommandCaller only after a lower change from the slider
        /// thumb or the lower entry. Writing LowerValue directly, or through the Min/Max handlers,
        /// does not call it.
        /// </summary>
        public static readonly BindableProperty LowerValueChangedCommandProperty = BindableProperty.Create(
            nameof(LowerValueChangedCommand),
            typeof(ICommand),
            typeof(RangeSliderView),
            null);

        public ICommand LowerValueChangedCommand
        {
            get => (ICommand) GetValue(LowerValueChangedCommandProperty);
            set
            {
                if (Equals(LowerValueChangedCommand, value))
                {
                    return;
                }

                SetValue(LowerValueChangedCommandProperty, value);
                OnPropertyChanged(nameof(LowerValueChangedCommand));
            }
        }

        #endregion

        #region UpperValueChangedCommand

        /// <summary>
        /// Runs only after an upper change from the slider thumb or the upper entry, never from the
        /// UpperValue property handler alone.
        /// </summary>
        public static readonly BindableProperty UpperValueChangedCommandProperty = BindableProperty.Create(
            nameof(UpperValueChangedCommand),
            typeof(ICommand),
            typeof(RangeSliderView),
            null);

        public ICommand UpperValueChangedCommand
        {
            get => (ICommand) GetValue(UpperValueChangedCommandProperty);
            set
            {
                if (Equals(UpperValueChangedCommand, value))
                {
                    return;
                }

                SetValue(UpperValueChangedCommandProperty, value);
                OnPropertyChanged(nameof(UpperValueChangedCommand));
            }
        }

        #endregion

        #endregion

        #region instance members

        #region properties

        /// <summary>
        /// Holds the last lower value applied by HandleNewValue and serves as its reference for the
        /// step filter. Each HandleNewValue action updates it before the bindable LowerValue so the
        /// nested handler sees no change.
        /// </summary>
        private double _lowerValue
        {
            get => _lowerValueField;
            set
            {
                if (_lowerValueField != value)
                {
                    _lowerValueField = value;
                    OnPropertyChanged(nameof(_lowerValue));
                }
            }
        }

        /// <summary>
        /// This is the upper counterpart of _lowerValue and the reference for the upper step
        /// filter.
        /// </summary>
        private double _upperValue
        {
            get => _upperValueField;
            set
            {
                if (_upperValueField != value)
                {
                    _upperValueField = value;
                    OnPropertyChanged(nameof(_upperValue));
                }
            }
        }


        #endregion

        #region data members

        #region constant fields

        /// <summary>
        /// These are the NumericEntryEffect instances attached to each entry, looked up once in the
        /// constructor. They parse typed text against the bounds given by the providers set there.
        /// </summary>
        private readonly NumericEntryEffect _lowerValueNumericEntryEffect;

        private readonly NumericEntryEffect _upperValueNumericEntryEffect;

        #endregion

        #region non-constant non-serializable fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _lowerValueField;
        /// <summary>
        /// It starts at the default upper value so the first comparison in HandleNewValue is made
        /// against the initial state. _lowerValueField starts at 0, which equals the default lower
        /// value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _upperValueField = _defaultUpperValue;
        /// <summary>
        /// Shared between the Min/Max handlers and the Lower/Upper handlers. It is raised around
        /// multi-bound updates so clamping is skipped while bounds are briefly out of order, such
        /// as Upper written below the old Lower.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Each caller receives a getter for its command, a getter for the current value and
        /// ConvertToValueType. Call() is invoked after an accepted slider or entry change.
        /// </summary>
        private DynamicCommandCaller _lowerValueChangedCommandCaller;
        private DynamicCommandCaller _upperValueChangedCommandCaller;

        #endregion

        #endregion

        #region constructors

        public RangeSliderView()
        {
            // Getters are passed instead of values, so LowerValue and the command are read
            // whenever the caller runs those getters.
            _lowerValueChangedCommandCaller
                = new DynamicCommandCaller(
                    () => LowerValueChangedCommand,
                    () => LowerValue,
                    ConvertToValueType);
            _upperValueChangedCommandCaller
                = new DynamicCommandCaller(
                    () => UpperValueChangedCommand,
                    () => UpperValue,
                    ConvertToValueType);
            // InitializeComponent creates Slider, EntryLowerValue and EntryUpperValue from the
            // XAML, and every step below uses them, so it must come first.
            InitializeComponent();

            ValueType = _defaultValueType;

            // First throws if the entry has no NumericEntryEffect. Because of the type test in the
            // predicate, the as-cast then cannot yield null.
            _lowerValueNumericEntryEffect =
                EntryLowerValue.Effects.First(x => x is NumericEntryEffect) as NumericEntryEffect;
            _lowerValueNumericEntryEffect.ValueTypeProvider = () => ValueType;
            _lowerValueNumericEntryEffect.MinProvider = () => Min;
            // The lower entry accepts values between Min and the current UpperValue. The providers
            // are lambdas, so the range follows the bounds at parse time.
            _lowerValueNumericEntryEffect.MaxProvider = () => UpperValue;
            _lowerValueNumericEntryEffect.EmptyValue = null;

            _upperValueNumericEntryEffect =
                EntryUpperValue.Effects.First(x => x is NumericEntryEffect) as NumericEntryEffect;
            _upperValueNumericEntryEffect.ValueTypeProvider = () => ValueType;
            // The upper entry accepts values between the current LowerValue and Max.
            _upperValueNumericEntryEffect.MinProvider = () => LowerValue;
            _upperValueNumericEntryEffect.MaxProvider = () => Max;
            _upperValueNumericEntryEffect.EmptyValue = null;

            // This fills both entries from the static defaults, not from property values that may
            // already be set.
            SetInitialEntryValues();
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Order matters: _lowerValue is written before LowerValue so the bindable handler's
        /// HandleNewValue finds no difference and leaves the slider alone. The command fires last,
        /// once the property, backing field and entry text agree.
        /// </summary>
        private void Slider_OnLowerValueChanged(object sender, EventArgs e)
        {
            HandleNewValue(_lowerValue, Slider.LowerValue, valueToSet =>
            {
                _lowerValue = valueToSet;
                LowerValue = valueToSet;
                EntryLowerValue.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
                _lowerValueChangedCommandCaller.Call();
            });
        }

        /// <summary>
        /// This is the upper-thumb counterpart, with the same ordering reasons as the lower thumb
        /// handler.
        /// </summary>
        private void Slider_OnUpperValueChanged(object sender, EventArgs e)
        {
            HandleNewValue(_upperValue, Slider.UpperValue, valueToSet =>
            {
                _upperValue = valueToSet;
                UpperValue = valueToSet;
                EntryUpperValue.Text = valueToSet.ToString(Thread.CurrentThread.CurrentUICulture);
                _upperValueChangedCommandCaller.Call();
            });
        }

        /// <summary>
        /// When TryParseInRange gives no value, the entry is reset from LowerValue. Completed and
        /// Unfocused both run this path; the second run parses the same text, finds _lowerValue
        /// already equal, and HandleNewValue drops it.
        /// </summary>
        private void EntryLowerValue_OnCompleted(object sender, EventArgs e)
        {
            var parsedValue = _lowerValueNumericEntryEffect.TryParseInRange(EntryLowerValue.Text);
            if (!parsedValue.HasValue)
            {
                SetEntryToLastOkValue(EntryLowerValue, LowerValue);
                return;
            }

            HandleNewOkLowerEntryValue(parsedValue.Value);
        }

        /// <summary>
        /// Leaving the field commits the text the same way as Completed.
        /// </summary>
        private void EntryLowerValueUnfocusedHandler(object sender, FocusEventArgs e)
        {
            var parsedValue = _lowerValueNumericEntryEffect.TryParseInRange(EntryLowerValue.Text);
            if (!parsedValue.HasValue)
            {
                SetEntryToLastOkValue(EntryLowerValue, LowerValue);
                return;
            }

            HandleNewOkLowerEntryValue(parsedValue.Value);
        }

        /// <summary>
        /// The upper entry is parsed between LowerValue and Max; an unusable text restores
        /// UpperValue.
        /// </summary>
        private void EntryUpperValue_OnCompleted(object sender, EventArgs e)
        {
            var parsedValue = _upperValueNumericEntryEffect.TryParseInRange(EntryUpperValue.Text);
            if (!parsedValue.HasValue)
            {
                SetEntryToLastOkValue(EntryUpperValue, UpperValue);
                return;
            }

            HandleNewOkUpperEntryValue(parsedValue.Value);
        }

        private void EntryUpperValueUnfocusedHandler(object sender, FocusEventArgs e)
        {
            var parsedValue = _upperValueNumericEntryEffect.TryParseInRange(EntryUpperValue.Text);
            if (!parsedValue.HasValue)
            {
                SetEntryToLastOkValue(EntryUpperValue, UpperValue);
                return;
            }

            HandleNewOkUpperEntryValue(parsedValue.Value);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Integer types truncate toward zero through the cast, so 3.9 shows as "3". Decimal types
        /// round to DecimalPrecision, so with precision 1, 2.46 shows as "2.5". Any other type
        /// throws.
        /// </summary>
        private void SetEntryToLastOkValue(Entry entry, double value)
        {
            if (ValueType.IsInteger())
            {
                var valueInt = (int) value;
                entry.Text = valueInt.ToString(Thread.CurrentThread.CurrentUICulture);
                return;
            }

            if (ValueType.IsDecimal())
            {
                var parsedDecimal = Math.Round(value, (int) DecimalPrecision);
                entry.Text = parsedDecimal.ToString(Thread.CurrentThread.CurrentUICulture);
                return;
            }

            throw new Exception($"Value type = {ValueType} not supported");
        }

        /// <summary>
        /// The entry text is not rewritten here, so the typed text stays as entered. If setting
        /// Slider.LowerValue raises the thumb event, Slider_OnLowerValueChanged finds _lowerValue
        /// already equal and does nothing.
        /// </summary>
        private void HandleNewOkLowerEntryValue(double parsedValue)
        {
            HandleNewValue(_lowerValue, parsedValue, valueToSet =>
            {
                _lowerValue = valueToSet;
                LowerValue = valueToSet;
                Slider.LowerValue = valueToSet;
                _lowerValueChangedCommandCaller.Call();
            });
        }

        /// <summary>
        /// Upper counterpart: the backing field, property and slider are written in that order,
        /// then the command runs.
        /// </summary>
        private void HandleNewOkUpperEntryValue(double parsedValue)
        {
            HandleNewValue(_upperValue, parsedValue, valueToSet =>
            {
                _upperValue = valueToSet;
                UpperValue = valueToSet;
                Slider.UpperValue = valueToSet;
                _upperValueChangedCommandCaller.Call();
            });
        }

        /// <summary>
        /// Integer case: both values are truncated, and changes smaller than IntegerStep are
        /// dropped. For example, old 3 and new 3.7 both become 3, so nothing happens; with step 2,
        /// old 3 and new 4.2 differ by 1 and are ignored. Decimal case: the new value is rounded
        /// first, and so is the difference, which absorbs floating error. With precision 1 and step
        /// 0.1, old 0.5 and new 0.56 give 0.6. The raw difference 0.0999… rounds to 0.1, which is
        /// not below the step, so 0.6 is applied.
        /// </summary>
        private void HandleNewValue(double oldValue, double parsedValue, Action<double> setNewValueAction)
        {
            if (ValueType.IsInteger())
            {
                int parsedValueInt = (int) parsedValue;
                int oldValueInt = (int) oldValue;
                if (Math.Abs(oldValueInt - parsedValueInt) < IntegerStep)
                {
                    return;
                }

                setNewValueAction.Invoke(parsedValueInt);
            }
            else if (ValueType.IsDecimal())
            {
                var parsedDecimal = Math.Round(parsedValue, (int) DecimalPrecision);
                if (Math.Round(Math.Abs(oldValue - parsedDecimal), (int) DecimalPrecision) < DecimalStep)
                {
                    return;
                }

                setNewValueAction.Invoke(parsedDecimal);
            }
            else
            {
                throw new Exception($"Value type = {ValueType} not supported");
            }
        }

        /// <summary>
        /// This reads the static defaults rather than the current properties. Integer and decimal
        /// types both show "0" and "1", since rounding 0 and 1 leaves them whole; any other
        /// ValueType throws.
        /// </summary>
        private void SetInitialEntryValues()
        {
            if (ValueType.IsInteger())
            {
                var lowerValueInt = (int) _defaultLowerValue;
                EntryLowerValue.Text = lowerValueInt.ToString(Thread.CurrentThread.CurrentUICulture);
                var upperValueInt = (int) _defaultUpperValue;
                EntryUpperValue.Text = upperValueInt.ToString(Thread.CurrentThread.CurrentUICulture);
                return;
            }

            if (ValueType.IsDecimal())
            {
                var lowerValueDecimalParsed = Math.Round(_defaultLowerValue, (int) DecimalPrecision);
                EntryLowerValue.Text = lowerValueDecimalParsed.ToString(Thread.CurrentThread.CurrentUICulture);
                var upperValueDecimalParsed = Math.Round(_defaultUpperValue, (int) DecimalPrecision);
                EntryUpperValue.Text = upperValueDecimalParsed.ToString(Thread.CurrentThread.CurrentUICulture);
                return;
            }

            throw new Exception($"Value type = {ValueType} not supported");
        }

        /// <summary>
        /// ValueType is read at call time, so the command callers built in the constructor follow
        /// later type changes.
        /// </summary>
        private object ConvertToValueType(object param) => param.ConvertToNumeric(ValueType);
        #endregion

        #endregion
    }
}
