/*
 * Builds the input control for one parameter in an image viewer sidebar, choosing a checkbox,
 * slider, text entry, picker, button or stepper from the bound ParameterViewModel's Type. When the
 * binding context changes, the matching control is created, seeded from the view model and placed
 * in InputContainer. The name, help and description labels then copy its enabled and visible
 * state. The view model's IsAppearing event triggers OnAppearing once, which attaches
 * SetParameterCommand to the control. Values set while the control was being built therefore
 * happen before any command is attached.
 */
using System;
using System.Collections;
using JALTETOR.Controls.Buttons.MainButtons;
using JALTETOR.Controls.Inputs;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Utils.Extensions.Types;
using JALTETOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.Sidebar.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterView : ContentView
    {
        /// <summary>
        /// The view model whose IsAppearing event this view is subscribed to; null when the binding
        /// context is not a ParameterViewModel.
        /// </summary>
        ParameterViewModel _viewModel;

        public ParameterView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Detaches from the previous view model first so that a replaced context can no longer
            // call OnAppearing on this view.
            if (_viewModel != null)
            {
                _viewModel.IsAppearing -= OnAppearing;
            }
            _viewModel = BindingContext as ParameterViewModel;
            if (_viewModel == null)
            {
                // InputContainer keeps whatever control it already held.
                return;
            }
            _viewModel.IsAppearing += OnAppearing;
            // There is no default case, so a Type not listed here leaves the previous content in
            // place.
            switch (_viewModel.Type)
            {
                case Types.Checkbox:
                    {
                        InputContainer.Content = CreateCheckBoxControl();
                        break;
                    }
                case Types.Slider:
                    {
                        InputContainer.Content = CreateSliderControl();
                        break;
                    }
                case Types.Textbox:
                    {
                        InputContainer.Content = CreateEntryControl();
                        break;
                    }
                case Types.Combobox:
                    {
                        InputContainer.Content = CreatePickerControl();
                        break;
                    }
                case Types.Button:
                    {
                        InputContainer.Content = CreateButtonControl();
                        break;
                    }
                case Types.Stepper:
                    {
                        InputContainer.Content = CreateStepperControl();
                        break;
                    }
            }
            if (InputContainer.Content == null)
            {
                return;
            }
            // These label states are copied once here, not bound, so later changes to the
            // control's IsEnabled or IsVisible do not reach the labels.
            ParameterNameLabel.IsVisible = InputContainer.Content.IsVisible;
            ParameterNameLabel.IsEnabled = InputContainer.Content.IsEnabled;
            ParameterHelpLabel.IsEnabled = InputContainer.Content.IsEnabled;
            ParameterDescriptionLabel.IsEnabled = InputContainer.Content.IsEnabled;
        }

        CheckBoxView CreateCheckBoxControl()
        {
            var valueView = new CheckBoxView
            {
                BindingContext = _viewModel,
                Name = _viewModel.Name,
                IsEnabled = _viewModel.IsEnabled,
                IsVisible = _viewModel.IsVisible,
            };
            // Two-way, so ticking the box writes straight back to Value without any command.
            valueView.SetBinding(CheckBoxView.ValueProperty, nameof(_viewModel.Value), BindingMode.TwoWay);
            valueView.SetBinding(IsEnabledProperty, nameof(_viewModel.IsEnabled), BindingMode.TwoWay);
            return valueView;
        }

        EntryView CreateEntryControl()
        {
            var valueView = new EntryView
            {
                BindingContext = _viewModel,
                Placeholder = _viewModel.Name,
                IsEnabled = _viewModel.IsEnabled,
                IsVisible = _viewModel.IsVisible,
            };
            // One-way only: typed text reaches the view model through the UnfocusedCommand bound
            // in OnAppearing, not through this binding.
            valueView.SetBinding(EntryView.ValueProperty, nameof(_viewModel.Value), BindingMode.OneWay);
            return valueView;
        }

        PickerView CreatePickerControl()
        {
            // Each item is shown by its Name property. SelectedItem is seeded here and is then
            // kept in sync one way by the binding below.
            var valueView = new PickerView
            {
                BindingContext = _viewModel,
                SelectedItem = _viewModel.Value,
                Items = _viewModel.Items,
                ItemDisplayBinding = new Binding("Name"),
                IsEnabled = _viewModel.IsEnabled,
                IsVisible = _viewModel.IsVisible,
            };
            valueView.SetBinding(PickerView.SelectedItemProperty, nameof(_viewModel.Value), BindingMode.OneWay);
            valueView.SetBinding(IsEnabledProperty, nameof(_viewModel.IsEnabled), BindingMode.TwoWay);
            return valueView;
        }

        SliderView CreateSliderControl()
        {
            // The numeric type decides whether the slider moves in integer steps or in decimal
            // steps with a fixed precision.
            var numericType = _viewModel.ValueType.ToRealNumericType();
            var valueView = new SliderView
            {
                BindingContext = _viewModel,
                Max = _viewModel.Max,
                IsEnabled = _viewModel.IsEnabled,
                IsVisible = _viewModel.IsVisible,
                ValueType = numericType,
            };

            if (numericType.IsInteger())
            {
                // Convert.ToUInt32 rounds a fractional step to the nearest whole number and throws
                // on a negative one.
                valueView.IntegerStep = Convert.ToUInt32(_viewModel.Step);
            }
            else
            {
                // Converting through the string keeps the step's written digits. For example, a
                // step of 0.05 becomes the decimal 0.05 with scale 2.
                var stepDecimal = Convert.ToDecimal(_viewModel.Step.ToString());
                try
                {
                    // The fourth int from decimal.GetBits holds the scale in bits 16 to 23, which
                    // is byte 2 of its little-endian bytes. For 0.05 this gives a precision of 2
                    // and for 0.5 a precision of 1.
                    valueView.DecimalPrecision = BitConverter.GetBytes(decimal.GetBits(stepDecimal)[3])[2];
                }
                catch
                {
                    // If reading the scale fails, the slider falls back to one decimal place.
                    valueView.DecimalPrecision = 1;
                }

                // The slider still receives the step as a double, for example 0.05.
                valueView.DecimalStep = (double)stepDecimal;
            }

            valueView.SetBinding(SliderView.ValueProperty, nameof(_viewModel.Value), BindingMode.TwoWay);
            valueView.SetBinding(IsEnabledProperty, nameof(_viewModel.IsEnabled), BindingMode.TwoWay);
            return valueView;
        }

        Button CreateButtonControl()
        {
            // If the key is missing, buttonStyle stays null and the button keeps its default
            // style.
            Application.Current.Resources.TryGetValue("SolidPrimaryButton", out var buttonStyle);
            // CommandParameter 1 is fixed. The Command itself is bound only in OnAppearing.
            var valueView = new QuavomexButton
            {
                BindingContext = _viewModel,
                IsEnabled = _viewModel.IsEnabled,
                IsVisible = _viewModel.IsVisible,
                Text = _viewModel.Name,
                Style = (Style)buttonStyle,
                StyleKey = "SolidPrimaryButton",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CommandParameter = 1
            };

            return valueView;
        }
        
        StepperView CreateStepperControl()
        {
            var valueView = new StepperView
            {
                BindingContext = _viewModel,
                IsEnabled = _viewModel.IsEnabled,
                IsVisible = _viewModel.IsVisible,
                Min = _viewModel.Min,
                Max = _viewModel.Max,
                Value = (double)_viewModel.Value,
                Step = 1
            };
            // This overrides the step of 1 set in the initializer with the view model's Step.
            valueView.Step = Convert.ToDouble(_viewModel.Step);
            valueView.SetBinding(StepperView.ValueProperty, nameof(_viewModel.Value), BindingMode.OneWay);
            return valueView;
        }


        /// <summary>
        /// Runs only once for each subscription because it unsubscribes itself first. It casts
        /// InputContainer.Content to the control type for the current Type, which matches because
        /// both methods switch on the same Type value.
        /// </summary>
        void OnAppearing()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.IsAppearing -= OnAppearing;
            switch (_viewModel.Type)
            {
                case Types.Slider:
                    {
                        var valueView = (SliderView)InputContainer.Content;
                        // From here on, slider value changes invoke SetParameterCommand. IsEnabled
                        // is rebound with the default mode.
                        valueView.SetBinding(SliderView.ValueChangedCommandProperty, nameof(_viewModel.SetParameterCommand));
                        valueView.SetBinding(IsEnabledProperty, nameof(_viewModel.IsEnabled));
                        // Min is applied only now, after the initial value was set against Max
                        // alone during construction.
                        valueView.Min = _viewModel.Min;
                        break;
                    }
                case Types.Combobox:
                    {
                        var valueView = (PickerView)InputContainer.Content;
                        valueView.SetBinding(PickerView.SelectedIndexChangedCommandProperty, nameof(_viewModel.SetParameterCommand));
                        valueView.SetBinding(IsEnabledProperty, nameof(_viewModel.IsEnabled));
                        break;
                    }
                case Types.Checkbox:
                    {
                        // The checkbox needs no command because its two-way Value binding already
                        // updates the view model.
                        break;
                    }
                case Types.Textbox:
                    {
                        var valueView = (EntryView)InputContainer.Content;
                        // Edited text is committed only when the entry loses focus.
                        valueView.SetBinding(EntryView.UnfocusedCommandProperty, nameof(_viewModel.SetParameterCommand));
                        break;
                    }
                case Types.Button:
                    {
                        var valueView = (QuavomexButton)InputContainer.Content;
                        valueView.SetBinding(Button.CommandProperty, nameof(_viewModel.SetParameterCommand));
                        break;
                    }
                case Types.Stepper:
                    {
                        var valueView = (StepperView)InputContainer.Content;
                        // The stepper's value flows out only through this command, since its Value
                        // binding is one-way from the view model.
                        valueView.SetBinding(StepperView.ValueChangedCommandProperty, nameof(_viewModel.SetParameterCommand));
                        break;
                    }
            }
        }
    }
}
