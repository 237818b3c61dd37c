/*
 * Fills the image viewer's parameter sidebar for each viewer task the page shows, and keeps the
 * page's Device property in step with the device manager. The page model gets its own image viewer
 * model and viewer control service from the injected factories, once, at construction. Each time a
 * task reappears, OnReappearing applies the viewer control service's settings for that task and
 * then picks the parameter set and parameter groups for the task and the current device's sensor
 * type. OnLeaving resets those settings for the task. The device manager subscription made in
 * OnAppearing must stay paired with the removal in OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JALTETOR.Controls.ImageViewer;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.ViewerTask;

public class ViewerTaskPageViewModel : BasePageViewModel
{
    private readonly IDeviceManagerService _deviceManagerService;
    private readonly IViewerControlService _viewerControlService;

    /// <summary>
    /// Read anew from the device manager on every access, so two reads can differ. The null checks
    /// below guard the case where no device is current.
    /// </summary>
    public DeviceModel Device => _deviceManagerService.CurrentDevice;

    public ImageViewerViewModel ImageViewerViewModel { get; }

    public ViewerTaskPageViewModel(IDeviceManagerService deviceManagerService,
        Func<ImageViewerViewModel> imageViewerViewModelFactory, Func<IViewerControlService> viewerControlService,
        BasePageVMDependencies basePageVmDependencies,
        ILogger<ViewerTaskPageViewModel> logger = null) : base(basePageVmDependencies, true, logger)
    {
        _deviceManagerService = deviceManagerService;

        // Each factory is called exactly once, here, so this page model keeps one viewer model and
        // one control service for its whole life.
        ImageViewerViewModel = imageViewerViewModelFactory();
        _viewerControlService = viewerControlService();
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        // Paired with the removal in OnDisappearing. Without that removal, each appearance would
        // add the handler again, so one device change would be raised several times and this model
        // would stay reachable from the service.
        _deviceManagerService.PropertyChanged += OnAppPropertyChanged;
        ImageViewerViewModel.OnAppearing();
    }

    public override void OnDisappearing()
    {
        base.OnDisappearing();
        // Ends the subscription made in OnAppearing; removing a handler that was never added does
        // nothing.
        _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
        ImageViewerViewModel.OnDisappearing();
    }

    public override void OnReappearing(eTaskId id)
    {
        base.OnReappearing(id);
        // The sidebar is told first and the task settings are applied next, so they are in place
        // before the image viewer's own reappearing runs.
        ImageViewerViewModel.SidebarViewModel.OnReappearing();
        if (Device != null)
        {
            _viewerControlService.SetPageSpecificSettings(id, Device.Type);
        }
        ImageViewerViewModel.OnReappearing();
        

        // With no current device the whole switch is skipped, and the sidebar keeps the set and
        // groups it had before.
        if (Device == null)
        {
            return;
        }
        // The constant cases come before the pattern case at the end, so Measurement is handled by
        // its own case even though TaskGroups also lists it. A task id that matches no case leaves
        // the sidebar unchanged. Groups are added in the order listed, and CAMERA ends every fixed
        // list.
        switch (id)
        {
            case eTaskId.Raw:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                {
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                };
                break;
            case eTaskId.Counting:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                {
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Lighting, Device.Type)
                    , ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                };
                break;
            case eTaskId.Fractions:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                {
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Extraction, Device.Type),
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Lighting, Device.Type),
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                };
                break;
            case eTaskId.Volume:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                {
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Preparation, Device.Type),
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Fluidics, Device.Type),
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                };
                break;
            case eTaskId.Cleaning:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                {
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Fluidics, Device.Type),
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                };
                break;
            case eTaskId.Measurement:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                // Another sensor type (SR3D) gets the group its task names.
                switch (Device.Type)
                {
                    // Example: a Flow device on Measurement gets Acquisition, Extraction, Lighting
                    // and CAMERA, all editing the current set.
                    case DeviceModel.Sensortype.Flow:
                        ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                        {
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Acquisition, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Extraction, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Lighting, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                        };
                        break;
                    case DeviceModel.Sensortype.Flat:
                        ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                        {
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Acquisition, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Preparation, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Fluidics, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                        };
                        break;
                    // Any other sensor type switches to the setup set and gets the MEASUREMENT
                    // group through TaskGroups. It gets an empty list when that type has no such
                    // group.
                    default:
                        ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Setup;
                        ImageViewerViewModel.SidebarViewModel.ParameterGroups = SensorTaskGroups(id);
                        break;
                }

                break;
            case eTaskId.MeasurementFull:
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Current;
                // Only Flow and Flat have a case here. For another sensor type the set still
                // becomes the current set, but the groups stay as they were.
                switch (Device.Type)
                {
                    case DeviceModel.Sensortype.Flow:
                        ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                        {
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.LaserCharacterization, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Acquisition, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Extraction, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Lighting, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                        };
                        break;
                    case DeviceModel.Sensortype.Flat:
                        ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                        {
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.LaserCharacterization, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Acquisition, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Preparation, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Fluidics, Device.Type),
                            ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.CAMERA, Device.Type)
                        };
                        break;
                }

                break;
            case eTaskId.Oxidation:
                // Oxidation edits the application set and always looks up the Flow variant of its
                // group, whatever the device's sensor type.
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Application;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = new List<ParameterGroupModel>
                {
                    ParameterGroupModelsRepository.GetParameterList(ParameterGroupModelsRepository.ParameterGroup.Oxidation, DeviceModel.Sensortype.Flow),
                };
               break;
            // The SR3D viewer tasks show the group of their name for the device's sensor type and
            // edit the setup set, the one the save prompt checks; the page's own settings stay on
            // the current set.
            case var task when TaskGroups.ContainsKey(task):
                // Example: SetViewport maps to the VIEWPORT group looked up for the current
                // device's sensor type.
                ImageViewerViewModel.SidebarViewModel.ParameterSet = eParameterSet.Setup;
                ImageViewerViewModel.SidebarViewModel.ParameterGroups = SensorTaskGroups(task);
                break;
        }
    }

    /// <summary>The group of the task for the device's sensor type; none when that type has no such group.</summary>
    private List<ParameterGroupModel> SensorTaskGroups(eTaskId id)
    {
        // Callers pass only ids that are in TaskGroups (Measurement, or an id checked with
        // ContainsKey), so the indexer finds its key, and Device has already been checked for
        // null. A group whose BasicParameters is null counts as missing and yields an empty list,
        // not a list holding an empty group.
        var group = ParameterGroupModelsRepository.GetParameterList(TaskGroups[id], Device.Type);
        return group.BasicParameters == null ? new List<ParameterGroupModel>() : new List<ParameterGroupModel> { group };
    }

    /// <summary>
    /// Static and shared by all instances; maps ten task ids to a parameter group. It serves both
    /// as the match condition of the pattern case in OnReappearing and as the lookup in
    /// SensorTaskGroups.
    /// </summary>
    private static readonly Dictionary<eTaskId, ParameterGroupModelsRepository.ParameterGroup> TaskGroups = new()
    {
        { eTaskId.Summary, ParameterGroupModelsRepository.ParameterGroup.SUMMARY },
        { eTaskId.Show3DData, ParameterGroupModelsRepository.ParameterGroup.e3DDATA },
        { eTaskId.SetTrigger, ParameterGroupModelsRepository.ParameterGroup.TRIGGER },
        { eTaskId.SetupCamera, ParameterGroupModelsRepository.ParameterGroup.CAMERA },
        { eTaskId.Developer, ParameterGroupModelsRepository.ParameterGroup.PARAMETERS },
        { eTaskId.SetViewport, ParameterGroupModelsRepository.ParameterGroup.VIEWPORT },
        { eTaskId.Viewer, ParameterGroupModelsRepository.ParameterGroup.EXPLORE_SUMMARY },
        { eTaskId.Measurement, ParameterGroupModelsRepository.ParameterGroup.MEASUREMENT },
        { eTaskId.Filter, ParameterGroupModelsRepository.ParameterGroup.FILTER },
        { eTaskId.OutputFormat, ParameterGroupModelsRepository.ParameterGroup.OUTPUT },
    };

    public override void OnLeaving(eTaskId id)
    {
        base.OnLeaving(id);
        if (Device == null)
        {
            return;
        }

        // Undoes what SetPageSpecificSettings applied for this task in OnReappearing. The call is
        // skipped when no device is current, since it needs the sensor type.
        _viewerControlService.ResetPageSpecificSettings(id, Device.Type);
    }
    

    private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // The null-conditional calls skip logging when no logger was given, which the constructor
        // allows.
        _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));
        // Only a change of the current device matters; every other device manager property is
        // ignored. Device is re-raised because it is a computed wrapper that raises no change of
        // its own.
        if (args.PropertyName == nameof(IDeviceManagerService.CurrentDevice))
        {
            RaisePropertyChanged(() => Device);
        }
        _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));

    }

}
