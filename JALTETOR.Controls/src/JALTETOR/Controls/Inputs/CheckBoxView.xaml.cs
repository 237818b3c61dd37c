/*
 * A Xamarin.Forms view with a bindable text Name and a boolean Value, whose compiled XAML markup
 * the constructor loads; each property setter skips writes that leave the stored value unchanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Inputs {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckBoxView : ContentView {

		#region Properties

		/// <summary>
		/// Both properties default to an empty string or false and bind one-way.
		/// </summary>
		public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(CheckBoxView), string.Empty, BindingMode.OneWay);
		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(bool), typeof(CheckBoxView), false, BindingMode.OneWay);

		public string Name {
			get => (string)GetValue(NameProperty);
			set {
				// Ordinal comparison is case-sensitive, so "Box" replacing "box" counts as a
				// change.
				if (string.Equals(Name, value, StringComparison.Ordinal))
					return;
				SetValue(NameProperty, value);
				OnPropertyChanged(nameof(Name));
			}
		}

		public bool Value {
			get => (bool)GetValue(ValueProperty);
			set {
				if (Value == value)
					return;
				SetValue(ValueProperty, value);
				OnPropertyChanged(nameof(Value));
			}
		}


		#endregion

		#region Constructors

		public CheckBoxView() {
			// Builds the child elements declared in the paired XAML file.
			InitializeComponent();
		}

		#endregion
	}
}
