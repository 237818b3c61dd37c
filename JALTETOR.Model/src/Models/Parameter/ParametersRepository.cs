using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using JALTETOR.Model.Api;

namespace JALTETOR.Model.Models.Parameter
{
    /// <summary>
    /// Contains functions for retrieving and manipulating parameters in a Parameter Model form
    /// </summary>
    static class ParametersRepository
    {
        /// <summary>
        /// Retreives the parameters in the device's current parameter set from the device and returns a list of ParameterModels as well as a boolean indicating outcome of retrieval
        /// </summary>
        /// <returns>returns the list of parameter Models, and a boolean indicating success of retireval from device.</returns>
        public static async Task<(bool success, List<ParameterModel> parameterModel, string error)> GetParameterModels(this ApiWrapper device)
        {
            // A null device returns a failure with a message instead of throwing.
            if(device == null)
                return (success:false, null, error:"No device selected");

            // The false argument is passed to GetParameters as is. Every model built here is
            // tagged with the current parameter set.
            var parameterResult = await device.GetParameters(false);     
            var success = parameterResult.success;
            var parameters = parameterResult.parameters;
            var error = parameterResult.error;

            if (!success)
                return (success:false, null, error);

            var parameterModels = new List<ParameterModel>();
            // If mapping throws, the exception is swallowed and an empty list is returned while
            // success stays true.
            try
            {
                //maps a list of device parameters to their ParameterModel form.
                parameterModels = parameters
                    .Select(parameter => CreateParameterModel(parameter, eParameterSet.Current))
                    .ToList();
            }
            catch (Exception)
            {
            }

            // The list can contain null entries, because CreateParameterModel returns null when a
            // model cannot be built.
            return (success, parameterModels, error);
        }

        /// <summary>
        /// Retrieves the parameters in the device's default parameter set and returns them as a list of ParameterModels, while also returning a bool indicating success in retrieval.
        /// </summary>
        /// <returns>list of parameter models and bool with the result of retrieval</returns>
        public static async Task<(bool success, List<ParameterModel> parameterModel, string error)> GetDefaultParameterModels(this ApiWrapper device)
        {
            if(device == null)
                return (success:false, null, error:"No device selected");

            // This loads the default parameter set on the device and reads it back. The resulting
            // models are tagged with the default set.
            var parameterResult = await device.LoadDefaultParameterSetOnDevice();     
            var success = parameterResult.success;
            var parameters = parameterResult.parameters;
            var error = parameterResult.error;

            if (!success)
                return (success:false, null, error);

            var parameterModels = new List<ParameterModel>();
            try
            {
                //maps a list of device parameters to their ParameterModel form.
                parameterModels = parameters
                    .Select(parameter => CreateParameterModel(parameter, eParameterSet.Default))
                    .ToList();
            }
            catch (Exception)
            {
            }

            return (success, parameterModels, error);
        }

        /// <summary>
        /// Sets the value of the device's current parameter-set using the provided ParameterModel and returns a boolean indicating success of the operation. 
        /// </summary>
        public static async Task<(bool success, string error)> SetParameterModel(this ApiWrapper device, ParameterModel parameter, dynamic value)
        {
            if(device == null)
                return (success:false, error:"No device selected");
            
            // The parameter argument is not null-checked, so a null parameter throws here. The
            // value is dynamic, and the call passes the wrapper's result through unchanged.
            return await device.SetParameter(parameter.VsxParameter, value);
        }

        internal static ParameterModel CreateParameterModel(LORVINOR.VsxDriver.Parameter parameter, eParameterSet parameterSet)
        {
            ParameterModel parameterModel = null;
            try
            {
                // The model wraps a clone of the driver parameter, so later changes to the model
                // do not reach the driver object. The description text is a fixed placeholder
                // string.
                parameterModel = new ParameterModel(parameter.Clone(), parameterSet, "Lorem ipsum dolor sit amet, consectetur adipiscing elit.");
            }
            catch (Exception)
            {
            }
            // Returns null if building the model failed.
            return parameterModel;
        }
    }
}
