/*
 * Reads and writes device parameters within an eParameterSet, identified either by ParameterModel
 * or by ParameterId. Writes and copies come in async and Sync forms with the same arguments.
 * SetupModified and CurrentModified report changes per set, SaveParameters and Cancel act on them,
 * and whole sets move by set or by file name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Parameter;
namespace JALTETOR.Model.Services
{
    public interface IParameterService
    {
        (bool success, List<ParameterModel> list) GetParameters(eParameterSet parameterSet);

        ParameterModel GetParameterModel(eParameterSet parameterSet, ParameterId id);

        bool SetupModified { get; }
        bool CurrentModified { get; }

        /// <summary>
        /// Returns an untyped object; the generic overload below wraps the value in a tuple with
        /// success and message instead.
        /// </summary>
        object GetParameter(eParameterSet parameterSet, ParameterId id);
        (bool success, T value, string message) GetParameter<T>(eParameterSet parameterSet, ParameterId id);
        Task<(bool success, string message)> SaveParameters(eParameterSet setToSave);
        Task<(bool success, string message)> Cancel();
        /// <summary>
        /// Values are passed as object, so value types are boxed. A literal 0 as the second
        /// argument binds to the ParameterId overload as ParameterId.All, while null binds to this
        /// one.
        /// </summary>
        Task<(bool success, string message)> SetParameter(eParameterSet parameterSet, ParameterModel parameter, object value);
        Task<(bool success, string message)> SetParameter(eParameterSet parameterSet, ParameterId id, object value);
        Task<(bool success, string message)> UploadParameterSet(eParameterSet parameterSet);
        Task<(bool success, string message)> UploadParameterSet(string sourceFileName);
        Task<(bool success, string message)> DownloadParameterSet(string destinationFileName);
        Task<(bool success, string message)> LoadDefaultParameterSetOnDevice();
        Task<(bool success, string message)> CopyParameter(eParameterSet sourceParameterSet, eParameterSet targetParameterSet, ParameterId id);
        (bool success, string message) SetParameterSync(eParameterSet parameterSet, ParameterModel parameter, object value);
        (bool success, string message) SetParameterSync(eParameterSet parameterSet, ParameterId id, object value);
        (bool success, string message) CopyParameterSync(eParameterSet sourceParameterSet, eParameterSet targetParameterSet, ParameterId id);
    }
}
