/*
 * Drives an image bar with three tabs (timeline, cursor info and color range), each backed by a
 * child view model built from an injected factory. The constructor builds the tabs and children
 * and keeps the viewer control model from the service. OnAppearing activates the first tab, sets
 * cursor-info visibility from the current dimension, starts the children and subscribes to model
 * changes. OnDisappearing stops the children and unsubscribes, so the two calls should be paired.
 * Tabs are addressed by list position: 0 is the timeline and 1 is cursor info.
 */
using JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls;
using JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls.TimelineView;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar
{
    public class ImageBarViewModel : BaseViewModel
    {
        #region Fields

        private readonly ViewerControlModel _viewerControlModel;
        private readonly ILogger<ImageBarViewModel> _logger;

        /// <summary>
        /// A list of tab bar items
        /// </summary>
        private List<TabViewModel> _tabs;
        public List<TabViewModel> Tabs
        {
            get => _tabs; 
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning the
                // same list instance raises no notification, but a new list with identical items
                // does.
                if (Equals(Tabs, value))
                    return;

                _tabs = value;
                OnPropertyChanged();
            }
        }
        #endregion Fields

        #region Commands
        /// <summary>
        /// Toggle tabs command
        /// </summary>
        public IAsyncCommand<TabViewModel> ToggleTabsCommand { get; }
        #endregion Commands

        #region Child viewmodels

        public TimelineViewModel TimelineViewModel { get; }
        public CursorInfoViewModel CursorInfoViewModel { get; }
        public ColorRangeViewModel ColorRangeViewModel { get; }

        #endregion Child viewmodels

        public bool TimelineVisible { get; }

        #region Constructors
        /// <summary>
        /// Each factory is invoked exactly once, here. Only the ViewerControlModel of the service
        /// is kept. The logger is optional; every log call uses ?. so a null logger simply skips
        /// logging.
        /// </summary>
        public ImageBarViewModel(Func<TimelineViewModel> timelineViewModelFactory,
                                 Func<CursorInfoViewModel> cursorInfoViewModelFactory,
                                 Func<ColorRangeViewModel> colorRangeViewModelFactory,
                                 Func<IViewerControlService> viewerControlService,
                                 ILogger<ImageBarViewModel> logger = null)
        {
            _logger = logger;

            // Init tabs
            Tabs = new List<TabViewModel>();
            // The order matters because OnAppearing and the event handler reach these tabs by
            // index; reordering changes which tab is defaulted to or hidden.
            Tabs.Add(new TabViewModel("Timeline", 0, null));
            Tabs.Add(new TabViewModel("CursorInfo", 1, null));
            Tabs.Add(new TabViewModel("ColorRange", 2, null));

            // Init child viewmodels
            TimelineViewModel = timelineViewModelFactory.Invoke();
            CursorInfoViewModel = cursorInfoViewModelFactory.Invoke();
            ColorRangeViewModel = colorRangeViewModelFactory.Invoke();

            _viewerControlModel = viewerControlService.Invoke().ViewerControlModel;

            // Init commands
            ToggleTabsCommand = new AsyncCommand<TabViewModel>(ToggleTabsCommandExecute, null, null);
        }

        #endregion Constructors

        #region Public Methods

        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));

            // The handler is called directly rather than through the command; its task completes
            // synchronously, so ignoring it loses nothing.
            ToggleTabsCommandExecute(Tabs[0]); //defaulting to the first tab
            // No active-tab check is needed here, since the line above has just made only the
            // timeline active.
            Tabs[1].IsVisible = _viewerControlModel.CurrentDimension == DimensionId.e2D;
            TimelineViewModel.OnAppearing();
            CursorInfoViewModel.OnAppearing();
            ColorRangeViewModel.OnAppearing();

            // Subscribing on every appearance means calling OnAppearing twice without
            // OnDisappearing in between would attach the handler twice.
            _viewerControlModel.PropertyChanged += _viewerControlModel_PropertyChanged;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        public void OnDisappearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnDisappearing));

            TimelineViewModel.OnDisappearing();
            CursorInfoViewModel.OnDisappearing();
            ColorRangeViewModel.OnDisappearing();

            _viewerControlModel.PropertyChanged -= _viewerControlModel_PropertyChanged;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnDisappearing));
        }

        #endregion Public Methods

        #region Command handlers

        /// <summary>
        /// Toggle tabs command execute
        /// </summary>
        /// <param name="tappedTab"></param>
        /// <returns></returns>
        private Task<Unit> ToggleTabsCommandExecute(TabViewModel tappedTab)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ToggleTabsCommandExecute));

            // Matching is by Title, so every tab with the tapped title becomes active and all
            // others inactive. For example, tapping "ColorRange" activates Tabs[2] and clears
            // Tabs[0] and Tabs[1]. A null tappedTab throws here.
            foreach (TabViewModel tab in Tabs)
                tab.IsActive = tab.Title == tappedTab.Title;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(ToggleTabsCommandExecute));

            return Task.FromResult(Unit.Default);
        }

        #endregion Command handlers

        #region Event handlers

        /// <summary>
        /// Event handler for property changes on the viewer control model
        /// </summary>
        private void _viewerControlModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Hide the cursor info tab if in 3D mode (since the CursorInfo tool is 2D)
            switch (e.PropertyName)
            {
                // Only CurrentDimension changes are handled; any other property name falls through
                // the switch with no effect.
                case nameof(ViewerControlModel.CurrentDimension):
                    Tabs[1].IsVisible = _viewerControlModel.CurrentDimension == DimensionId.e2D;

                    // If hiding the currently active tab, automatically switch back to the timeline
                    if (Tabs[1].IsActive && (!Tabs[1].IsVisible))
                    {
                        Tabs[1].IsActive = false;
                        Tabs[0].IsActive = true;
                    }
                    break;
            }
        }

        #endregion Event handlers
    }
}
