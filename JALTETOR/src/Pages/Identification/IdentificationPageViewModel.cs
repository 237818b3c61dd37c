/*
 * Backs the identification page. On appearing, it reads the current parameter set and keeps the
 * entries whose Id matches an IdentificationIds name. It then fills Parameters with one name/value
 * pair per enum value, using the id and "n/a" when no parameter matches. While the page is shown,
 * it listens to the device manager and signals a change of Device when the current device changes.
 * TemplateSelector lets a bindable layout draw the first pair of its list with its own template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using JALTETOR.Controls.IdentificationTags;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using Xamarin.Forms;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.Identification
{
	public class IdentificationPageViewModel : BasePageViewModel
	{
		#region Private Members

		private readonly IDeviceManagerService _deviceManagerService;
		private readonly IDeviceService _deviceService;
		private readonly IParameterService _parameterService;
		#endregion

		#region Public Properties

		/// <summary>
		/// Device reads through to the device service on every access. The view learns of a new
		/// device only through OnAppPropertyChanged.
		/// </summary>
		public DeviceModel Device => _deviceService.DeviceModel;

		public IdentificationTagsViewModel IdentificationTagsViewModel { get; }

		#endregion

		#region Events
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<KeyValuePair<string, object>> _parameters = new ObservableCollection<KeyValuePair<string, object>>();
		public ObservableCollection<KeyValuePair<string, object>> Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				// Assigning the same collection instance raises no change notice.
				if (Equals(Parameters, value)) return;
				_parameters = value;
				OnPropertyChanged(nameof(Parameters));
			}
		}

		#endregion

		#region Constructor
		public IdentificationPageViewModel(IDeviceManagerService deviceManagerService, 
			IDeviceService deviceService, 
			IParameterService parameterService,
			Func<IdentificationTagsViewModel> identificationTagsViewModelFactory,
			BasePageVMDependencies basePageVmDependencies, 
			ILogger<IdentificationPageViewModel> logger = null) : 
			base(basePageVmDependencies, true, logger)
		{
			_deviceManagerService = deviceManagerService;
			_deviceService = deviceService;
			_parameterService = parameterService;

			// The factory runs once, so the page keeps one tags view model for its lifetime and
			// forwards OnAppearing to it.
			IdentificationTagsViewModel = identificationTagsViewModelFactory.Invoke();
		}
		#endregion


		#region Event Handlers

		public override void OnAppearing()
		{
			base.OnAppearing();

			_logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));

			// The handler is attached here and removed in OnDisappearing, so it only runs while
			// the page is visible.
			_deviceManagerService.PropertyChanged += OnAppPropertyChanged;

			IdentificationTagsViewModel.OnAppearing();

			// Clearing in place keeps bound views attached to the same collection. Without it,
			// each appearance would append another full set.
			Parameters.Clear();

			var (success, parameterModelList) = _parameterService.GetParameters(eParameterSet.Current);

			if (success)
			{
				var identParameters = parameterModelList
					.Where(p => Enum.IsDefined(typeof(IdentificationIds), p.Id))
					.ToList();

				// The loop walks the enum rather than the parameters, so the list always has one
				// entry per enum value in ascending value order, even when the device lacks some.
				// When Ids repeat, the first match wins.
				foreach (IdentificationIds id in Enum.GetValues(typeof(IdentificationIds)))
				{
					try
					{
						var parameter = identParameters.FirstOrDefault(p => p.Id == id.ToString());
						var name = parameter == null ? id.ToString() : parameter.Name;
						var value = parameter == null ? "n/a" : parameter.Value;
						Parameters.Add(new KeyValuePair<string, object>(name, value));
					}
					catch (Exception) { }
				}
			}

			_logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			_deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
		}

		private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			_logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));

			// Other property changes of the device manager are ignored.
			if (args.PropertyName == nameof(IDeviceManagerService.CurrentDevice))
				RaisePropertyChanged(() => Device);

			_logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
		}
        #endregion
	}

	public class TemplateSelector : DataTemplateSelector
	{
		public DataTemplate FirstParameterTemplate { get; set; }

		public DataTemplate ParameterTemplate { get; set; }

		/// <summary>
		/// Boxed KeyValuePair values compare by key and value. A later pair equal to the first in
		/// both would also get FirstParameterTemplate.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// The first item of the layout's list gets FirstParameterTemplate, also after the list
			// is cleared and loaded again.
			return Equals(item, BindableLayout.GetItemsSource(container)?.Cast<object>().FirstOrDefault()) ? FirstParameterTemplate : ParameterTemplate;
		}
	}
}
