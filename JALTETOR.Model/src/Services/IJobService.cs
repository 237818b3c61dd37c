/*
 * Job management contract in which every call is asynchronous and returns a success flag with a
 * message. The three getters also return a payload, which callers should read only together with
 * the success flag. A new job is created from a name plus a TemplateModel, and the other
 * operations take an existing JobModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Job;
namespace JALTETOR.Model.Services
{
    public interface IJobService
    {
        Task<(bool success, string message)> CreateJob(string name, TemplateModel template);
        Task<(bool success, string message)> DeleteJob(JobModel job);
        Task<(bool success, string message)> DuplicateJob(JobModel job);
        Task<(bool success, JobModel job, string message)> GetCurrentJob();
        Task<(bool success, List<JobModel> joblist, string message)> GetJobs();
        Task<(bool success, List<TemplateModel> templateList, string message)> GetTemplates();
        Task<(bool success, string message)> RenameJob(JobModel job, string name);
        Task<(bool success, string message)> SetCurrentJob(JobModel job);
    }
}
