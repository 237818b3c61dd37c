/*
 * Keeps three in-memory copies of a device's parameters: Backup as the saved baseline, Current as
 * what the device holds, and Setup as edits in progress. It keeps them in step with the device
 * through ApiWrapper. Init reads the parameters once and builds each list. A write to Setup or
 * Current that matches an entry in Current is sent to the device first and reaches the cache only
 * once the device accepts it, along with any values the device changed in turn. Save, Cancel, file
 * upload and default loading copy one list or the device state onto the others in place, and
 * SetupModified and CurrentModified compare against Backup by configuration and Id.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALTETOR.Model.Api;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using Microsoft.Extensions.Logging;
using LORVINOR.VsxDriver;

namespace JALTETOR.Model.Models.Parameter
{
    /// <summary>
    /// Declares the two read-only flags that report edits; ParameterCache below carries properties
    /// with the same names.
    /// </summary>
    public interface IParameterCache
    {
        #region Setup
        bool SetupModified { get; }
        #endregion   

        #region Current
        bool CurrentModified { get; }
        #endregion
    }

    /// <summary>
    /// Init must run before any member that reads the lists or the dictionary, since they stay null
    /// until then.
    /// </summary>
    public class ParameterCache : IParameterService
    {
        #region private members
        /// <summary>
        /// Methods that talk to the device check this first and return "No device selected" when it
        /// is null.
        /// </summary>
        private ApiWrapper CurrentDevice;

        private ILogger<ParameterCache> _logger;

        private List<ParameterModel> SetupParameters;
        private List<ParameterModel> CurrentParameters;
        private List<ParameterModel> BackupParameters;
        /// <summary>
        /// Holds the last list the device returned from a write or a file upload; the write loop
        /// reads it right after the call that set it.
        /// </summary>
        private List<LORVINOR.VsxDriver.Parameter> VsxParameters;
        /// <summary>
        /// Maps each set to the same list objects as the three fields, so after Init the lists are
        /// only changed in place and never replaced. A set with no entry, such as Default, finds no
        /// list, and lookups yield null or failure.
        /// </summary>
        private Dictionary<eParameterSet, List<ParameterModel>> Parameters;
        #endregion

        public ParameterCache(
            ApiWrapper currentDevice,
            ILogger<ParameterCache> logger)
        {
            // Nothing is read from the device here; Init does that.
            CurrentDevice = currentDevice;
            _logger = logger;
        }

        public async Task<(bool success, string error)> Init()
        {
            if (CurrentDevice == null)
                return (false, "No device selected");

            // The deconstruction declares new locals that hide the fields, so only the three model
            // lists keep the result.
            var (success, VsxParameters, error) = await CurrentDevice.GetParameters(true);

            if (!success)
                return (false, error);

            // Each set gets its own CreateParameterModel call tagged with that set, and Select
            // keeps the device's order in all three lists.
            BackupParameters = VsxParameters.Select(parameter => ParametersRepository.CreateParameterModel(parameter, eParameterSet.Backup)).ToList();
            CurrentParameters = VsxParameters.Select(parameter => ParametersRepository.CreateParameterModel(parameter, eParameterSet.Current)).ToList();
            SetupParameters = VsxParameters.Select(parameter => ParametersRepository.CreateParameterModel(parameter, eParameterSet.Setup)).ToList();            

            Parameters = new Dictionary<eParameterSet, List<ParameterModel>>
            {
                [eParameterSet.Backup] = BackupParameters,
                [eParameterSet.Current] = CurrentParameters,
                [eParameterSet.Setup] = SetupParameters,
            };

            return (true, string.Empty);
        }

        public bool SetupModified => CheckDifferences(SetupParameters);

        public bool CurrentModified => CheckDifferences(CurrentParameters);           

        /// <summary>
        /// Compares each entry's Value with the Backup entry of the same ConfigId and Id using
        /// object.Equals, so boxed values must match in type as well as number: an int 6000 against
        /// a double 6000.0 counts as a change. Any exception, whether from no Backup match, a null
        /// Value or lists not yet built, counts as a difference, so both flags read true before
        /// Init.
        /// </summary>
        private bool CheckDifferences(IEnumerable<ParameterModel> parameterList)
        {
            bool differenceFound;

            try
            {
                differenceFound = parameterList.Any(p => !p.Value.Equals(BackupParameters.First(x => x.ConfigId == p.ConfigId && x.Id == p.Id).Value));
            }
            catch (Exception)
            {
                differenceFound = true;
            }

            return differenceFound;
        }

        public Task<(bool success, string message)> SetParameter(eParameterSet set, ParameterModel parameter, object value)
        {
            // Matches by Id and ConfigId, so the write hits the entry in that exact configuration.
            return SetParametersImpl(set, parameter.Id, parameter.ConfigId, value);
        }

        public Task<(bool success, string message)> SetParameter(eParameterSet set, ParameterId id, object value)
        {
            // With no ConfigId, the first entry with this Id in list order is written, whatever
            // its configuration.
            return SetParametersImpl(set, id.ToString(), null, value);
        }

        public (bool success, string message) SetParameterSync(eParameterSet set, ParameterModel parameter, object value)
        {
            // With sync set, SetParametersImpl reaches no await, so the task is already complete
            // and Result returns without blocking.
            return SetParametersImpl(set, parameter.Id, parameter.ConfigId, value, true).Result;
        }

        public (bool success, string message) SetParameterSync(eParameterSet set, ParameterId id, object value)
        {
            return SetParametersImpl(set, id.ToString(), null, value, true).Result;
        }

        private async Task<(bool success, string error)> SetParametersImpl(eParameterSet set, string parameterId, string configId, object value, bool sync = false)
        {
            try
            {
                // Enums are stored and sent as their names, which is the form GetParameter<T>
                // parses ENUM values back from. A null value throws here and comes back as a
                // failure with the exception message.
                if(value.GetType().IsEnum)
                {
                    value = value.ToString();
                }

                ParameterModel cachedModel = null;
                ParameterModel currentModel = null;

                // Setup finds both its own entry and the Current one, so a Setup edit also goes to
                // the device and to Current. Backup touches only its cache entry, and Current only
                // the device and Current.
                switch (set)
                {
                    case eParameterSet.Setup:
                        cachedModel = SetupParameters.FirstOrDefault(x => x.Id == parameterId && (configId == null || x.ConfigId == configId));
                        currentModel = CurrentParameters.FirstOrDefault(x => x.Id == parameterId && (configId == null || x.ConfigId == configId));
                        break;
                    case eParameterSet.Backup:
                        cachedModel = BackupParameters.FirstOrDefault(x => x.Id == parameterId && (configId == null || x.ConfigId == configId));
                        break;
                    case eParameterSet.Current:
                        currentModel = CurrentParameters.FirstOrDefault(x => x.Id == parameterId && (configId == null || x.ConfigId == configId));
                        break;
                    default:
                        return (false, "Invalid parameter set");
                }

                // The device write comes before any cache change: on failure the method returns
                // and neither the Current nor the cached entry is modified.
                if (currentModel != null)
                {
                    if (CurrentDevice == null)
                        return (false, "No device selected");

                    bool success;
                    string error;

                    if (!sync)
                    {
                        (success, VsxParameters, error) = await CurrentDevice.SetParameter(currentModel.VsxParameter, value);
                    }
                    else
                    {
                        (success, VsxParameters, error) = CurrentDevice.SetParameterSync(currentModel.VsxParameter, value);
                    }

                    if (!success)
                    {
                        return (false, error);
                    }

                    // The loop below may overwrite this with the device's own form of the value
                    // when the device returns this parameter.
                    currentModel.Value = value;                        
                }

                // Runs also when no device call was made, as for a Backup write or a Setup entry
                // missing from Current. Both the model and its VsxParameter take the value, so a
                // later UploadParameterSet sends it.
                if (cachedModel != null)
                {
                    cachedModel.Value = value;
                    cachedModel.VsxParameter.Value = value;
                }
               
                // The device may answer a write with a list of parameters it changed as a side
                // effect. Those values and enable flags are copied into all three lists; Setup and
                // Backup take only values the device changed on its own (not the written one or
                // others Current already holds), so a write to Current alone leaves Setup as it was
                // and the baseline follows device-side dependencies. If no device call was made,
                // nothing is copied (the field still holds the last operation's list).
                foreach(var newParam in (currentModel != null ? VsxParameters : null) ?? new List<LORVINOR.VsxDriver.Parameter>())
                {
                    // Compared as text: a written 6000.0 comes back as the device's 6000.
                    var changedByDevice = !Equals(CurrentParameters.FirstOrDefault(x => x.Id == newParam.ParameterId && x.ConfigId == newParam.ConfigId)?.Value?.ToString(), newParam.Value?.ToString());
                    // Each returned value goes to the entry with its Id in its own configuration,
                    // also when the written parameter was found by Id alone.
                    var param = SetupParameters.FirstOrDefault(x => x.Id == newParam.ParameterId && x.ConfigId == newParam.ConfigId);

                    if (param != null)
                    {
                        if (changedByDevice) param.Value = newParam.Value;
                        param.IsEnabled = newParam.Enable;
                    }

                    param = CurrentParameters.FirstOrDefault(x => x.Id == newParam.ParameterId && x.ConfigId == newParam.ConfigId);

                    if (param != null)
                    {
                        // Current always takes the device's value, since it mirrors the device.
                        param.Value = newParam.Value;
                        param.IsEnabled = newParam.Enable;
                    }

                    param = BackupParameters.FirstOrDefault(x => x.Id == newParam.ParameterId && x.ConfigId == newParam.ConfigId);

                    if (param != null)
                    {
                        if (changedByDevice) param.Value = newParam.Value;
                        param.IsEnabled = newParam.Enable;
                    }
                }                

                return (true, "");
            }
            catch (Exception e)
            {
                // Any exception, such as a null value or a missing list, ends here as a failure
                // carrying the message, logged at debug level.
                _logger?.LogDebug("[{_function_}] - Set parameter failed: {1}", nameof(SetParametersImpl), e.Message);
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Looks up by Id alone and returns the first entry in list order. An unknown Id or a set
        /// with no list returns null.
        /// </summary>
        public object GetParameter(eParameterSet parameterSet, ParameterId id)
        {
            Parameters.TryGetValue(parameterSet, out var parameters);
            return parameters?.FirstOrDefault(x => x.Id == id.ToString())?.Value;
        }

        /// <summary>
        /// Same Id-only lookup as GetParameter, but returns the model itself, so changes made to it
        /// act on the cache.
        /// </summary>
        public ParameterModel GetParameterModel(eParameterSet parameterSet, ParameterId id)
        {
            Parameters.TryGetValue(parameterSet, out var parameters);
            return parameters?.FirstOrDefault(x => x.Id == id.ToString());
        }

        /// <summary>
        /// ENUM values are held as names and parsed into T, which must then be that enum type.
        /// Other values are unboxed directly, so T must be the exact stored type: a stored int 6000
        /// read as double throws InvalidCastException and returns (false, 0, message).
        /// </summary>
        public (bool success, T value, string message) GetParameter<T>(eParameterSet parameterSet, ParameterId id)
        {
            try
            {
                ParameterModel model = GetParameterModel(parameterSet, id);

                if (model == null)
                    return (false, default(T), "Unknown parameter");

                T value;

                if (model.ValueType == ValueTypes.ENUM)
                {                    
                    value = (T)Enum.Parse(typeof(T), (string)model.Value);
                }
                else
                {
                    value = (T)model.Value;
                }

                return (true, value, "");
            }
            catch (Exception e)
            {
                return (false, default(T), e.Message);
            }
        }        

        /// <summary>
        /// Sends the VsxParameter objects of the chosen list rather than the models' Value fields;
        /// SetParametersImpl sets both for Setup and Backup entries. The cache itself is not
        /// changed here.
        /// </summary>
        public async Task<(bool success, string message)> UploadParameterSet(eParameterSet parameterSet)
        {
            var parameters = GetParameters(parameterSet);

            if (!parameters.success)
                return (false, "Invalid parameter list");

            if (CurrentDevice == null)
                return (false, "No device selected");

            var vsxParameterList = parameters.list.Select(vp => vp.VsxParameter).ToList();
            return await CurrentDevice.UploadParameterSet(vsxParameterList);
        }

        /// <summary>
        /// Makes modelList mirror the device list in place, matching by ConfigId and Id. Example:
        /// models A,B and device list B,C leave B with a cloned VsxParameter and its Value, append
        /// C as a new model and remove A, giving B,C. New models are tagged Current whatever list
        /// they join, and IsEnabled is not copied onto existing ones.
        /// </summary>
        private static void UpdateParameterList(List<ParameterModel> modelList, List<LORVINOR.VsxDriver.Parameter> parameterList)
        {
            foreach(var parameter in parameterList)
            {
                var model = modelList.FirstOrDefault(x => x.ConfigId == parameter.ConfigId && x.Id == parameter.ParameterId);

                if (model != null)
                {
                    model.VsxParameter = parameter.Clone();
                    model.Value = parameter.Value;
                }
                else
                {
                    var newModel = ParametersRepository.CreateParameterModel(parameter, eParameterSet.Current);
                    modelList.Add(newModel);
                }                               
            }

            // Removal runs after the merge, so entries just added always have a counterpart and
            // stay.
            var modelsToRemove = modelList.Where(p => parameterList.FirstOrDefault(pp => pp.ParameterId == p.Id && pp.ConfigId == p.ConfigId) == null).ToList();

            foreach (var modelToRemove in modelsToRemove)
                modelList.Remove(modelToRemove);
        }

        /// <summary>
        /// Same merge between two cached lists. The target gets a clone of each source
        /// VsxParameter, so later edits to one list's device objects do not reach the other, while
        /// Value is copied as it is.
        /// </summary>
        private static void UpdateParameterList(List<ParameterModel> toList, List<ParameterModel> fromList)
        {
            foreach (var fromModel in fromList)
            {
                var toModel = toList.FirstOrDefault(x => x.ConfigId == fromModel.ConfigId && x.Id == fromModel.Id);

                if (toModel != null)
                {
                    toModel.VsxParameter = fromModel.VsxParameter.Clone();
                    toModel.Value = fromModel.Value;
                }
                else
                {
                    var newModel = ParametersRepository.CreateParameterModel(fromModel.VsxParameter, eParameterSet.Current);
                    toList.Add(newModel);
                }
            }

            var modelsToRemove = toList.Where(p => fromList.FirstOrDefault(pp => pp.Id == p.Id && pp.ConfigId == p.ConfigId) == null).ToList();

            foreach (var modelToRemove in modelsToRemove)
                toList.Remove(modelToRemove);
        }       

        /// <summary>
        /// The device loads the file, then the full list is read back into the field and merged
        /// into Setup and Current. Backup is left alone, so the modified flags report the file's
        /// changes until a save or cancel.
        /// </summary>
        public async Task<(bool success, string message)> UploadParameterSet(string sourceFileName)
        {
            if (CurrentDevice == null)
                return (false, "No device selected");

            var (success, error) = await CurrentDevice.UploadParameterSet(sourceFileName);

            if (!success)
                return (false, error);

            (success, VsxParameters, error) = await CurrentDevice.GetParameters(true);
            
            if (!success)
                return (false, error);

            UpdateParameterList(SetupParameters, VsxParameters);
            UpdateParameterList(CurrentParameters, VsxParameters);

            return (success, error);
        }

        public async Task<(bool success, string message)> DownloadParameterSet(string destinationFileName)
        {
            if (CurrentDevice == null)
                return (false, "No device selected");

            // Only the device writes the file; no list changes.
            var (success, error) = await CurrentDevice.DownloadParameterSet(destinationFileName);

            return (success, error);
        }

        public async Task<(bool success, string message)> LoadDefaultParameterSetOnDevice()
        {
            if (CurrentDevice == null)
                return (false, "No device selected");

            // This declares a local that hides the field. A failed call returns its error before
            // the lists are touched.
            var (success, VsxParameters, error) = await CurrentDevice.LoadDefaultParameterSetOnDevice();

            if (!success)
                return (false, error);

            // As with a file upload, Backup keeps the old baseline, so the defaults show as
            // changes wherever they differ from it.
            UpdateParameterList(SetupParameters, VsxParameters);
            UpdateParameterList(CurrentParameters, VsxParameters);

            return (success, error);
        }

        /// <summary>
        /// Success only says the set has a list in the dictionary. The returned list is the live
        /// one, so a caller's changes to it affect the cache.
        /// </summary>
        public (bool success, List<ParameterModel> list) GetParameters(eParameterSet parameterSet)
        {
            Parameters.TryGetValue(parameterSet, out var parameters);

            return (parameters != null, parameters);
        }

        /// <summary>
        /// Two device steps must both succeed before any list changes: first the set is uploaded,
        /// then the device's SaveParameters runs. Afterwards the saved list is copied into the
        /// other two and becomes the new Backup baseline, so copied entries compare equal.
        /// </summary>
        public async Task<(bool success, string message)> SaveParameters(eParameterSet setToSave)
        {
            if (CurrentDevice == null)
                return (false, "No device selected");

            var (success, error) = await UploadParameterSet(setToSave);

            if (!success)
                return (success, error);

            (success, error) = await CurrentDevice.SaveParameters();
    
            if (!success)
                return (success, error);

            switch (setToSave)
            {
                case eParameterSet.Setup:
                    {
                        UpdateParameterList(BackupParameters, SetupParameters);
                        UpdateParameterList(CurrentParameters, SetupParameters);
                        break;
                    }
                case eParameterSet.Current:
                    {
                        UpdateParameterList(BackupParameters, CurrentParameters);
                        UpdateParameterList(SetupParameters, CurrentParameters);
                        break;
                    }
                case eParameterSet.Backup:
                    {
                        UpdateParameterList(SetupParameters, BackupParameters);
                        UpdateParameterList(CurrentParameters, BackupParameters);
                        break;
                    }
                case eParameterSet.Default:
                    {
                        UpdateParameterList(BackupParameters, VsxParameters);
                        break;
                    }
            }
            return (success, error);            
        }

        /// <summary>
        /// Restores the device to the Backup list, then resets Setup and Current to it; a failed
        /// upload leaves the cache unchanged. The null device check happens inside
        /// UploadParameterSet.
        /// </summary>
        public async Task<(bool success, string message)> Cancel()
        {                  
            var (success, error) = await UploadParameterSet(eParameterSet.Backup);

            if (!success)
                return (success, error);

            UpdateParameterList(SetupParameters, BackupParameters);
            UpdateParameterList(CurrentParameters, BackupParameters);

            return (success, error);            
        }

        /// <summary>
        /// Reads both values by Id alone. With dynamic, == compares by runtime type, so two boxed
        /// 5s or two equal strings skip the write and return success. Unequal values go through
        /// SetParameter by Id, which includes the device write for Setup or Current.
        /// </summary>
        public async Task<(bool success, string message)> CopyParameter(eParameterSet sourceParameterSet, eParameterSet targetParameterSet, ParameterId id)
        {
            dynamic sourceParameter = GetParameter(sourceParameterSet, id);
            dynamic targetParameter = GetParameter(targetParameterSet, id);

            if (sourceParameter == null)
                return (false, "Error getting source parameter");
            
            if (targetParameter == sourceParameter)
                return (true, string.Empty);

            return await SetParameter(targetParameterSet, id, sourceParameter);
        }

        /// <summary>
        /// Same as CopyParameter, but writes through SetParameterSync.
        /// </summary>
        public (bool success, string message) CopyParameterSync(eParameterSet sourceParameterSet, eParameterSet targetParameterSet, ParameterId id)
        {
            dynamic sourceParameter = GetParameter(sourceParameterSet, id);
            dynamic targetParameter = GetParameter(targetParameterSet, id);

            if (sourceParameter == null)
                return (false, "Error getting source parameter");

            if (targetParameter == sourceParameter)
                return (true, string.Empty);

            return SetParameterSync(targetParameterSet, id, sourceParameter);
        }
    }
}
