/*
 * Builds the sidebar's tabs of parameter view models from a list of parameter groups, and lets one
 * tab at a time be marked active. Assigning ParameterGroups first tears down any existing tabs,
 * calling OnDisappearing on their parameter view models. It then rebuilds the tabs from the
 * service's parameter set chosen by ParameterSet and calls OnAppearing on each new view model.
 * OnAppearing subscribes to screen-property and trigger-source changes, and OnDisappearing clears
 * the groups and unsubscribes, so the two are meant to be called in pairs. IsPaginationVisible is
 * worked out from the router each time it is read, and is re-announced when screen properties
 * change or on OnReappearing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using JALTETOR.Controls.ImageViewer.Controls.Sidebar.Controls;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.Screen;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Controls.ImageViewer.Controls.Sidebar
{
    public class SidebarViewModel : BaseViewModel
    {
        private readonly Func<ParameterModel, ParameterViewModel>   _parameterViewModelFactory;
        private readonly ILogger<SidebarViewModel>                  _logger;
        private readonly IParameterService                          _parameterService;
        private readonly IRouter                                    _router;
        /// <summary>
        /// The only mutable field. It is null while no tabs are built, and ClearParameters resets
        /// it to null.
        /// </summary>
        private          List<ParameterGroupModel>                  _parameterGroups;
        private readonly ParameterModel                             _triggerSourceModel;
        private readonly IScreenProperties                          _screenProperties;

        public List<ParameterGroupModel> ParameterGroups
        {
            get => _parameterGroups;
            set
            {
                // List<T> does not override Equals, so this is a reference check. Assigning the
                // same instance does nothing, but a different list with identical contents tears
                // down and rebuilds every tab.
                if (Equals(ParameterGroups, value))
                    return;

                // Old tabs are torn down only if groups were set before. ClearParameters reads
                // Tabs, so it must run before the new value is stored.
                if (_parameterGroups != null)
                    ClearParameters();

                _parameterGroups = value;
                // A null value still reaches CreateParameters, which returns early and leaves Tabs
                // empty after the clear.
                CreateParameters(_parameterGroups);

                this.RaisePropertyChanged(() =>
                                              ParameterGroups);
                OnPropertyChanged(nameof(ParameterGroups));
            }
        }

        public List<TabViewModel> Tabs
        {
            get => tabs;
            set
            {
                if (Equals(Tabs, value))
                    return;

                tabs = value;

                OnPropertyChanged(nameof(Tabs));
            }
        }
        /// <summary>
        /// This is true only when the current parent page exists and its Id is Measurement, and a
        /// null page gives false. Nothing is cached, so bindings see changes only through the
        /// notifications raised elsewhere.
        /// </summary>
        public bool IsPaginationVisible => _router.CurrentParentPage?.Id == eTaskId.Measurement;

        public IAsyncCommand<TabViewModel> ToggleTabsCommand { get; }
        /// <summary>
        /// Changing the set does not rebuild the tabs by itself. It takes effect on the next
        /// assignment to ParameterGroups.
        /// </summary>
        public eParameterSet ParameterSet
        {
            get => parameterSet;
            set
            {
                if (parameterSet == value)
                    return;

                parameterSet = value;
                OnPropertyChanged(nameof(ParameterSet));
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<TabViewModel>   tabs          = new List<TabViewModel>();
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private eParameterSet        parameterSet = eParameterSet.Current;

        /// <summary>
        /// The logger is optional, and every log call goes through ?. so a null logger is never
        /// dereferenced.
        /// </summary>
        public SidebarViewModel(IParameterService       parameterService,
                                IRouter                 router,
                                IScreenProperties       screenProperties,
                                Func<ParameterModel
                                   , ParameterViewModel> parameterViewModelFactory,
                                ILogger<SidebarViewModel> logger = null)
        {
            _parameterViewModelFactory = parameterViewModelFactory;
            _parameterService          = parameterService;
            _screenProperties          = screenProperties;
            _router                    = router;
            _logger                    = logger;

            ToggleTabsCommand = new AsyncCommand<TabViewModel>(ToggleTabsCommandExecute);

            // Fetched once from the Current set. It may be null, so every use is guarded.
            _triggerSourceModel = _parameterService.GetParameterModel(eParameterSet.Current, ParameterId.TriggerSource);
        }

        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter"
                            , nameof(OnAppearing));

            // C# events do not deduplicate, so calling OnAppearing twice without OnDisappearing in
            // between attaches this handler twice.
            _screenProperties.PropertyChanged += ScreenPropertiesOnPropertyChanged;

            if (_triggerSourceModel != null) _triggerSourceModel.PropertyChanged += TriggerSourceModel_PropertyChanged;
            // The handler is run once right away so the current state is applied without waiting
            // for a change. nameof is resolved at compile time, so this line does not dereference
            // the model even when it is null.
            TriggerSourceModel_PropertyChanged(this
                                             , new PropertyChangedEventArgs(nameof(_triggerSourceModel.IsEnabled)));

            _logger?.LogDebug("[{_function_}] - Exit"
                            , nameof(OnAppearing));
        }

        public void OnDisappearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter"
                            , nameof(OnDisappearing));

            // Going through the setter makes ClearParameters call OnDisappearing on every
            // parameter view model and empty Tabs. It must not be replaced by a direct field
            // write.
            ParameterGroups = null;

            if (_screenProperties != null) _screenProperties.PropertyChanged -= ScreenPropertiesOnPropertyChanged;
            if (_triggerSourceModel != null) _triggerSourceModel.PropertyChanged -= TriggerSourceModel_PropertyChanged;

            _logger?.LogDebug("[{_function_}] - Exit"
                            , nameof(OnDisappearing));
        }

        /// <summary>
        /// Only the pagination flag is re-announced here. Subscriptions and tabs are not restored,
        /// so after OnDisappearing, OnAppearing and a new ParameterGroups assignment are needed to
        /// bring the tabs back.
        /// </summary>
        public void OnReappearing()
        {
            this.RaisePropertyChanged(() =>
                                          IsPaginationVisible);
        }

        private void CreateParameters(List<ParameterGroupModel> parameterGroups)
        {
            // The service is queried before the null check. On failure the method returns without
            // touching Tabs, which stay empty if the setter has just cleared them.
            var (success, result) = _parameterService.GetParameters(ParameterSet);
            if (!success)
                return;

            if (parameterGroups == null)
                return;

            // Change-notification entries are dropped before any lookup, so they never appear in
            // either list, even for ParameterId.All.
            var parameters = result
                            .Where(pm => pm.Type != Types.CHANGE_NOTIFICATION)
                            .ToList();

            Tabs = parameterGroups
                  .Select((tab, index) =>
                          {
                              var basicParameters    = new List<ParameterViewModel>();
                              var advancedParameters = new List<ParameterViewModel>();

                              #region Basic parameters

                              // If the ids include ParameterId.All, every filtered parameter is
                              // taken in service order and any other listed ids are ignored.
                              // Otherwise each id is matched by its string form. First throws when
                              // nothing matches, and the empty catch skips that id, so for [A, X]
                              // where only A exists the tab gets one view model. A duplicated id
                              // yields two separate view models.
                              if (tab.BasicParameters != null)
                                  if (tab.BasicParameters.Contains(ParameterId.All))
                                      basicParameters
                                          = parameters
                                           .Select(parameter => _parameterViewModelFactory(parameter))
                                           .ToList();
                                  else
                                      foreach (var parameterId in tab.BasicParameters)
                                          try
                                          {
                                              var parameter = parameters
                                                             .First(p => p.Id == parameterId.ToString());
                                              basicParameters.Add(_parameterViewModelFactory(parameter));
                                          }
                                          catch (Exception)
                                          { }

                              #endregion

                              #region Advanced parameters

                              // The advanced list follows the same rules. A parameter named in
                              // both lists gets two independent view models.
                              if (tab.AdvancedParameters != null)
                                  if (tab.AdvancedParameters.Contains(ParameterId.All))
                                      advancedParameters
                                          = parameters
                                           .Select(parameter => _parameterViewModelFactory(parameter))
                                           .ToList();
                                  else
                                      foreach (var parameterId in tab.AdvancedParameters)
                                          try
                                          {
                                              var parameter = parameters
                                                             .First(p => p.Id == parameterId.ToString());
                                              advancedParameters.Add(_parameterViewModelFactory(parameter));
                                          }
                                          catch (Exception)
                                          { }

                              #endregion

                              // The index passed is the group's position in ParameterGroups. The
                              // title is the group's key; the view translates it.
                              var tabViewModel = new TabViewModel(tab.TitleKey
                                                                , index
                                                                , basicParameters
                                                                , advancedParameters);
                              return tabViewModel;
                          })
                  .ToList();

            // OnAppearing runs only after every tab is built, and ClearParameters balances it with
            // OnDisappearing on the same instances.
            foreach (var tab in Tabs)
            {
                foreach (var basicParameter in tab.BasicParameters)
                    basicParameter.OnAppearing();
                foreach (var advancedParameter in tab.AdvancedParameters)
                    advancedParameter.OnAppearing();
            }
        }

        private void ClearParameters()
        {
            foreach (var tab in Tabs)
            {
                foreach (var basicParameter in tab.BasicParameters)
                    basicParameter.OnDisappearing();
                foreach (var advancedParameter in tab.AdvancedParameters)
                    advancedParameter.OnDisappearing();
            }

            // The list is cleared in place, so no Tabs notification is raised here. The next
            // CreateParameters assigns a new list instance, which does raise one.
            Tabs.Clear();
            // Only this view model lets go of the groups; the caller's list stays as it was handed in.
            _parameterGroups = null;
        }

        private Task<Unit> ToggleTabsCommandExecute(TabViewModel tappedTab)
        {
            _logger?.LogDebug("[{_function_}] - Enter",
                              nameof(ToggleTabsCommandExecute));

            // Tabs are matched by Title, not by reference, so tabs sharing a title become active
            // together. tappedTab must not be null, or reading its Title throws.
            foreach (var tab in Tabs)
                tab.IsActive = tab.Title == tappedTab.Title;

            _logger?.LogDebug("[{_function_}] - Exit",
                              nameof(ToggleTabsCommandExecute));

            // The work is synchronous, so an already completed task is returned.
            return Task.FromResult(Unit.Default);
        }

        private void ScreenPropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any screen property change re-announces the flag, whichever property changed.
            this.RaisePropertyChanged(() =>
                                          IsPaginationVisible);
        }

        /// <summary>
        /// This runs once from OnAppearing with IsEnabled as the property name, and again on every
        /// trigger-source property change while subscribed.
        /// </summary>
        private void TriggerSourceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
