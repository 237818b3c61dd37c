/*
 * Wraps a driver parameter as a bindable model that raises PropertyChanged when it changes. Most
 * properties read straight through to the wrapped parameter, and Value writes back into it. The
 * constructor copies the item list once, then sets Value and IsEnabled from the parameter.
 * Replacing the wrapped parameter raises a notification for each derived property. Two specific
 * parameter ids always report as enabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using LORVINOR.VsxDriver;
using LORVINOR.Foundation.Protocol.Xml.Vsx;
using VsxValueTypes = LORVINOR.Foundation.Protocol.Xml.Vsx.ValueTypes;

namespace JALTETOR.Model.Models.Parameter
{
  public class ParameterModel : INotifyPropertyChanged
  {
    private bool _isEnabled;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LORVINOR.VsxDriver.Parameter _vsxParameter;

    public event PropertyChangedEventHandler PropertyChanged;

    public ParameterModel(LORVINOR.VsxDriver.Parameter vsxParameter, eParameterSet parameterSet, string description)
    {
      Description = description;
      VsxParameter = vsxParameter;
      ParameterSet = parameterSet;
      // Items is a snapshot taken here. Replacing VsxParameter later neither rebuilds it nor
      // raises a notification for it.
      Items = vsxParameter.Items.Select(item => new ItemTuple { Id = item.Id, Name = item.Name }).ToList();
      Value = VsxParameter.Value;
      // _isEnabled starts false, so this stores the parameter's current Enable flag in the local
      // field.
      IsEnabled = VsxParameter.Enable;
    }

    public string Description { get; }

    public string ConfigId => VsxParameter.ConfigId;

    public string Id => VsxParameter.ParameterId;

    public bool IsEnabled
    {
      get
      {
        // These two ids report enabled whatever the local flag or the parameter's Enable says.
        if (Id == ParameterId.AutoTriggerFrameRate.ToString() || Id == ParameterId.TriggerActivation.ToString())
          return true;

        // Otherwise both flags must hold: a local true with parameter Enable false gives false.
        return _isEnabled && VsxParameter.Enable;
      }
      set
      {
        // Compares against the local field, not the getter, so the parameter's Enable flag plays
        // no part here.
        if (_isEnabled == value)
          return;

        // For the two special ids any change stores true, so assigning false to them still leaves
        // the field true.
        if (Id == ParameterId.AutoTriggerFrameRate.ToString() || Id == ParameterId.TriggerActivation.ToString())
        {
          _isEnabled = true;
          OnPropertyChanged();
          return;
        }

        _isEnabled = value;
        OnPropertyChanged();
      }
    }

    public bool IsVisible => VsxParameter.Visible;

    public IList<ItemTuple> Items { get; }

    public object Max => VsxParameter.Max;

    public object Min => VsxParameter.Min;

    public object Step => VsxParameter.Step;

    public string Name => VsxParameter.Name;

    /// <summary>
    /// Integer and real fields both become sliders, and any other parameter type falls back to a
    /// combobox.
    /// </summary>
    public Types Type => VsxParameter.Type switch
    {
      ParameterTypes.CheckBox => Types.Checkbox,
      ParameterTypes.TextField => Types.Textbox,
      ParameterTypes.IntegerField or ParameterTypes.RealField => Types.Slider,
      _ => Types.Combobox
    };

    public string Unit => VsxParameter.Unit;

    public object Value
    {
      get => VsxParameter.Value;

      set
      {
        // Uses object equality, so boxed values of different numeric types (int 5 against long 5)
        // count as different and are written.
        if (Equals(Value, value))
          return;

        VsxParameter.Value = value;
        OnPropertyChanged();
      }
    }

    public object DefaultValue => VsxParameter.DefaultValue;

    /// <summary>
    /// Value types not listed here map to UNKNOWN.
    /// </summary>
    public ValueTypes ValueType => VsxParameter.ValueType switch
    {
      VsxValueTypes.Boolean => ValueTypes.BOOL,
      VsxValueTypes.Integer16 => ValueTypes.INT16,
      VsxValueTypes.Integer32 => ValueTypes.INT,
      VsxValueTypes.Integer64 => ValueTypes.LONG,
      VsxValueTypes.Unsigned32 => ValueTypes.UINT,
      VsxValueTypes.Single => ValueTypes.FLOAT,
      VsxValueTypes.Double => ValueTypes.DOUBLE,
      VsxValueTypes.Enumeration => ValueTypes.ENUM,
      VsxValueTypes.String => ValueTypes.STRING,
      _ => ValueTypes.UNKNOWN
    };

    public eParameterSet ParameterSet { get; }

    internal LORVINOR.VsxDriver.Parameter VsxParameter
    {
      get => _vsxParameter;
      set
      {
        // An equal parameter skips every notification below.
        if (Equals(_vsxParameter, value))
          return;

        _vsxParameter = value;
        OnPropertyChanged(nameof(ConfigId));
        OnPropertyChanged(nameof(Id));
        OnPropertyChanged(nameof(IsEnabled));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(Max));
        OnPropertyChanged(nameof(Min));
        OnPropertyChanged(nameof(Step));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Type));
        OnPropertyChanged(nameof(Unit));
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(DefaultValue));
        OnPropertyChanged(nameof(ValueType));
        // With no argument, CallerMemberName reports VsxParameter itself.
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Lets derived classes raise a notification with prepared event args.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      PropertyChanged?.Invoke(this, eventArgs);
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Id and name pair copied from one of the driver parameter's items.
    /// </summary>
    public class ItemTuple
    {
      public string Id { get; set; }

      public string Name { get; set; }
    }
  }
}
