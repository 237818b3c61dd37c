/*
 * Mirrors a viewer control model's frame counter, timestamp, grabber mode and container count into
 * bindable properties, and sends play, pause, step, seek and snapshot requests back through the
 * viewer control service. OnAppearing subscribes to the model's PropertyChanged event and copies
 * its current values, and OnDisappearing unsubscribes, so the two calls must be paired.
 * CurrentPosition is a container index from 0 to MaxPosition, and setting it recomputes IsNotFirst
 * and IsNotLast. Export asks the user for a zip location, stores its folder in app state, and has
 * the camera service save the model's current container there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.Files.Saving;
using JALTETOR.Utils.UnitNS;
using JALTETOR.Utils.Xamarin.Files.Saving;
using JALTETOR.ViewModels;
using Xamarin.Essentials;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls.TimelineView
{
    public class TimelineViewModel : BaseViewModel
    {
        public IAsyncCommand ExportImageCommand { get; }
        public IAsyncCommand<PlayControlActions> ActionCommand { get; }
        public IAsyncCommand SeekingCommand { get; }
        public IAsyncCommand TakeSnapshotCommand { get; }

        private readonly ICameraService _cameraService;
        private readonly IViewerControlService _viewerControlService;
        private readonly IFileSave _fileSave;
        private readonly IAppState _appState;

        /// <summary>
        /// Set to false when an export starts and back to true when it ends, so a view can bind to
        /// it while the dialog and save are running.
        /// </summary>
        private bool _enableExportImageCommand = true;
        public bool EnableExportImageCommand
        {
            get => _enableExportImageCommand;
            set
            {
                if (_enableExportImageCommand == value) return;
                _enableExportImageCommand = value;
                OnPropertyChanged(nameof(EnableExportImageCommand));
            }
        }

        /// <summary>
        /// Holds the translated Done text, or the translated Error text followed by the service's
        /// message. It is cleared only in OnAppearing.
        /// </summary>
        private string _saveResult = string.Empty;
        public string SaveResult
        {
            get => _saveResult;
            set
            {
                if (string.Equals(_saveResult, value, StringComparison.Ordinal)) return;
                _saveResult = value;
                OnPropertyChanged(nameof(SaveResult));
            }
        }

        /// <summary>
        /// False while an export runs and true afterwards, including when the dialog returns no
        /// location and SaveResult keeps its earlier text.
        /// </summary>
        private bool _saveResultAvailable = false;
        public bool SaveResultAvailable
        {
            get => _saveResultAvailable;
            set
            {
                if (_saveResultAvailable == value) return;
                _saveResultAvailable = value;
                OnPropertyChanged(nameof(SaveResultAvailable));
            }
        }
        private ulong _frameCounter;

        public ulong FrameCounter
        {
            get => _frameCounter;
            set
            {
                if (_frameCounter == value) return;
                _frameCounter = value;
                OnPropertyChanged(nameof(FrameCounter));
                this.RaisePropertyChanged(() => FrameCounter);
            }
        }

        private ulong _time;

        public ulong Time
        {
            get => _time;
            set
            {
                if (_time == value) return;
                _time = value;
                OnPropertyChanged(nameof(Time));
                this.RaisePropertyChanged(() => Time);
            }
        }

        /// <summary>
        /// A container index in the range 0 to MaxPosition. The edge flags are refreshed only by
        /// this setter, so code that changes MaxPosition sets CurrentPosition afterwards.
        /// </summary>
        private int _currentPosition;

        public int CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
            set
            {
                if (_currentPosition == value) return;
                _currentPosition = value;
                OnPropertyChanged(nameof(CurrentPosition));
                // With MaxPosition 5, position 0 gives IsNotFirst false and IsNotLast true, and
                // position 5 gives true and false. Setting the same value returns early and leaves
                // the flags as they are.
                IsNotFirst = value > 0;
                IsNotLast = value < MaxPosition;
            }
        }

        /// <summary>
        /// Callers clamp this to at least 1 with Math.Max, so the range 0 to MaxPosition always has
        /// two distinct ends.
        /// </summary>
        private int _maxPosition = 1;

        public int MaxPosition
        {
            get => _maxPosition;
            set
            {
                if (_maxPosition == value) return;
                _maxPosition = value;
                OnPropertyChanged(nameof(MaxPosition));
            }
        }


        /// <summary>
        /// Starts as true until OnAppearing reads the model's actual grabber mode.
        /// </summary>
        private bool _playing = true;

        public bool Playing
        {
            get => _playing;
            set
            {
                if (_playing == value) return;
                _playing = value;
                OnPropertyChanged(nameof(Playing));
            }
        }

        private bool _isNotFirst;

        public bool IsNotFirst
        {
            get => _isNotFirst;
            set
            {
                if (_isNotFirst == value) return;
                _isNotFirst = value;
                OnPropertyChanged(nameof(IsNotFirst));
            }
        }

        private bool _isNotLast;

        public bool IsNotLast
        {
            get => _isNotLast;
            set
            {
                if (_isNotLast == value) return;
                _isNotLast = value;
                OnPropertyChanged(nameof(IsNotLast));
            }
        }

        /// <summary>
        /// The factory is called once, and the returned service is kept for the view model's
        /// lifetime.
        /// </summary>
        public TimelineViewModel(ICameraService cameraService, IFileSave fileSave, IAppState appState, Func<IViewerControlService> viewerControlService)
        {
            _cameraService = cameraService;
            _fileSave = fileSave;
            _appState = appState;
            _viewerControlService = viewerControlService();

            ExportImageCommand = new AsyncCommand(ExportImageCommandExecute);
            ActionCommand = new AsyncCommand<PlayControlActions>(ActionCommandExecute);
            SeekingCommand = new AsyncCommand(SeekingCommandExecute);
            TakeSnapshotCommand = new AsyncCommand(TakeSnapshotCommandExecute);
        }

        public void OnAppearing()
        {
            // Subscribing before copying the current values means a change made after this line
            // still reaches the handler.
            _viewerControlService.ViewerControlModel.PropertyChanged += _viewerControlModel_PropertyChanged;

            SaveResult = string.Empty;
            SaveResultAvailable = false;

            FrameCounter = _viewerControlService.ViewerControlModel.CurrentFrameCounter;
            Time = _viewerControlService.ViewerControlModel.CurrentTimeStamp;
            Playing = _viewerControlService.ViewerControlModel.CurrentGrabberMode == GrabberMode.Play;
            // A MaxContainerIndex of 0 or below gives 1, and 7 gives 7. The position then jumps to
            // the newest container.
            MaxPosition = Math.Max(1, _viewerControlService.ViewerControlModel.MaxContainerIndex);
            CurrentPosition = MaxPosition;
        }

        public void OnDisappearing()
        {
            // Without this, the model's event keeps a reference to this instance and keeps
            // updating it after the view has gone.
            _viewerControlService.ViewerControlModel.PropertyChanged -= _viewerControlModel_PropertyChanged;
        }

        /// <summary>
        /// Matches property names by the member's simple name through nameof. Changes to any other
        /// property are ignored.
        /// </summary>
        private void _viewerControlModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewerControlService.ViewerControlModel.CurrentFrameCounter):
                    FrameCounter = _viewerControlService.ViewerControlModel.CurrentFrameCounter;
                    break;
                case nameof(_viewerControlService.ViewerControlModel.CurrentTimeStamp):
                    Time = _viewerControlService.ViewerControlModel.CurrentTimeStamp;
                    break;
                case nameof(_viewerControlService.ViewerControlModel.CurrentGrabberMode):
                    Playing = _viewerControlService.ViewerControlModel.CurrentGrabberMode == GrabberMode.Play;
                    break;
                // A change in the container count moves the position to the newest container,
                // which discards a position the user stepped to.
                case nameof(_viewerControlService.ViewerControlModel.MaxContainerIndex):
                    MaxPosition = Math.Max(1, _viewerControlService.ViewerControlModel.MaxContainerIndex);
                    CurrentPosition = MaxPosition;
                    break;
            }
        }

        private async Task<Unit> ExportImageCommandExecute()
        {
            EnableExportImageCommand = false;
            SaveResultAvailable = false;
            // Reads the last used folder from app state. If none is stored, it falls back to a
            // subfolder of the user's Documents folder.
            var lastPath = await _appState.GetOrFetchObject("PribeRoAppState_LastPathForSaveImage_Key", () => Task.FromResult(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PribeRoImages")));
            // The same zip filter is passed for each of the four platform entries below.
            string[] fileTypes = new[] { "image|*.zip" };

            // The suggested name carries the current local time down to the millisecond, so
            // repeated exports get different default names.
            FileSaveResult saveResult = await _fileSave.ChooseSaveLocationAndName(
                                TranslateManager.Instance["Dialog_SaveImage_Title"],
                                lastPath,
                                $"Container{DateTime.Now:yyyyMMddHHmmssfff}.zip",
                                new Dictionary<DevicePlatform, IEnumerable<string>> {
                                    { DevicePlatform.Android, fileTypes },
                                    { DevicePlatform.iOS, fileTypes },
                                    { DevicePlatform.UWP, fileTypes },
                                    { DevicePlatform.Unknown, fileTypes }
                                });

            // A null result means no location was chosen, so nothing is stored or saved.
            if (saveResult != null)
            {
                await _appState.PutObject("PribeRoAppState_LastPathForSaveImage_Key", saveResult.DirPath);
                // Saves the model's CurrentContainerIndex rather than CurrentPosition. Stepping,
                // seeking and snapshots copy the position into that index, so the two usually
                // match.
                var res = _cameraService.SaveContainer(_viewerControlService.ViewerControlModel.CurrentContainerIndex, saveResult.FullPath);
                SaveResult = res.success ? TranslateManager.Instance["_Done"] : TranslateManager.Instance["_Error"] + ": " + res.message;
            }
            EnableExportImageCommand = true;
            SaveResultAvailable = true;

            return Unit.Default;
        }

        /// <summary>
        /// Play toggles between play and pause and jumps to the newest container. Backward and
        /// Forward always pause first and then move one step within 0 to MaxPosition.
        /// </summary>
        private Task<Unit> ActionCommandExecute(PlayControlActions playControlAction)
        {
            switch (playControlAction)
            {
                case PlayControlActions.Play:
                    // Both branches reset the position to MaxPosition. The position is not copied
                    // to CurrentContainerIndex here, because the check below skips Play.
                    if (Playing)
                    {
                        Playing = false;
                        CurrentPosition = MaxPosition;
                        _viewerControlService.SetGrabberMode(GrabberMode.Pause);
                    }
                    else
                    {
                        Playing = true;
                        CurrentPosition = MaxPosition;
                        _viewerControlService.SetGrabberMode(GrabberMode.Play);
                    }
                    break;
                case PlayControlActions.Backward:
                    Playing = false;
                    _viewerControlService.SetGrabberMode(GrabberMode.Pause);
                    // At position 0 this does nothing, but the grabber has still been paused and
                    // the index is rewritten below.
                    if (CurrentPosition > 0)
                        CurrentPosition--;
                    break;
                case PlayControlActions.Forward:
                    Playing = false;
                    _viewerControlService.SetGrabberMode(GrabberMode.Pause);
                    if (CurrentPosition < MaxPosition)
                        CurrentPosition++;
                    break;
            }
            // A step shows the container it stepped to.
            if (playControlAction != PlayControlActions.Play)
                _viewerControlService.ViewerControlModel.CurrentContainerIndex = CurrentPosition;

            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Uses whatever CurrentPosition already holds. It pauses only when that is not the newest
        /// container, so seeking to the end leaves the grabber mode unchanged.
        /// </summary>
        private Task<Unit> SeekingCommandExecute()
        {
            if (CurrentPosition != MaxPosition)
            {
                Playing = false;
                _viewerControlService.SetGrabberMode(GrabberMode.Pause);
            }
            _viewerControlService.ViewerControlModel.CurrentContainerIndex = CurrentPosition;
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Requests snapshot mode and then shows the newest container. Because MaxPosition is at
        /// least 1, the index written is never 0.
        /// </summary>
        private Task<Unit> TakeSnapshotCommandExecute()
        {
            _viewerControlService.SetGrabberMode(GrabberMode.Snapshot);
            CurrentPosition = MaxPosition;
            _viewerControlService.ViewerControlModel.CurrentContainerIndex = CurrentPosition;
            return Task.FromResult(Unit.Default);
        }
    }
}
