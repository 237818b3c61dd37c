/*
 * Turns the API wrapper's raw job and template data into JobModel and TemplateModel objects,
 * exposed as extension methods that each return a (Success, value, Error) tuple. Listing or
 * reading jobs sends each dynamic job through CreateJobModel, which fetches that job's template
 * and queries the current job to set its current flag, so each job costs two more API calls. A
 * null device yields failure with an empty error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JALTETOR.Model.Models.Job
{
    internal static class JobsRepository
    {
        public static async Task<(bool Success, JobModel Job, string Error)> GetCurrentJobModel(this Api.ApiWrapper device)
        {
            if (device == null)
                return (false, null, string.Empty);

            var (jobSuccess, job, jobError) = await device.GetCurrentJob();
            if (!jobSuccess)
                return (false, null, jobError);

            return await CreateJobModel(device, job);
        }

        public static async Task<(bool Success, List<JobModel> Jobs, string Error)> GetJobModels(this Api.ApiWrapper device)
        {
            if (device == null)
                return (false, null, string.Empty);

            var (jobsSuccess, jobs, jobsError) = await device.GetJobs();
            if (!jobsSuccess)
                return (false, null, jobsError);

            var jobModels = new List<JobModel>();
            foreach (object job in jobs)
            {
                var (jobSuccess, jobModel, jobError) = await CreateJobModel(device, job);
                // A job whose template cannot be loaded is dropped from the list without reporting
                // its error.
                if (!jobSuccess)
                    continue;

                jobModels.Add(jobModel);
            }

            // The result reflects only the list call, so it can succeed while holding fewer models
            // than jobs returned.
            return (jobsSuccess, jobModels, jobsError);
        }

        public static async Task<(bool Success, List<TemplateModel> Templates, string Error)> GetTemplateModels(this Api.ApiWrapper device)
        {
            if (device == null)
                return (false, null, string.Empty);

            var (success, templates, error) = await device.GetTemplates();
            if (!success)
                return (false, null, error);

            // CreateTemplateModel takes a dynamic argument, so its result is dynamic; the cast
            // makes the list typed as TemplateModel.
            var templateModels = templates.Select(template => (TemplateModel)CreateTemplateModel(template)).ToList();

            return (success, templateModels, error);
        }


        public static async Task<(bool Success, string Error)> SetCurrentJobModel(this Api.ApiWrapper device, JobModel job)
        {
            // Name is sent as DisplayName, the member name that CreateJobModel reads from API
            // jobs.
            var jobInfo = new { job.Id, DisplayName = job.Name, TemplateId = job.Template.Id };
            if (device == null)
                return (false, string.Empty);

            return await device.SetCurrentJob(jobInfo);
        }

        private static async Task<(bool Success, JobModel Job, string Error)> CreateJobModel(Api.ApiWrapper device, dynamic job)
        {
            if (device == null)
                return (false, null, string.Empty);

            // Assigning to string converts the dynamic member at runtime, before it is passed to
            // GetTemplate.
            string templateId = job.TemplateId;
            var (templateSuccess, template, templateError) = await device.GetTemplate(templateId);
            if (!templateSuccess)
                return (false, null, templateError);

            (_, dynamic currentJob, _) = await device.GetCurrentJob();

            // The success and error of the current-job lookup are discarded; the current flag
            // comes only from comparing Ids.
            JobModel jobModel = new JobModel(
                job.Id,
                job.DisplayName,
                currentJob?.Id == job.Id,
                CreateTemplateModel(template)
            );

            return (true, jobModel, string.Empty);
        }

        private static TemplateModel CreateTemplateModel(dynamic template)
        {
            return new TemplateModel(template.Id, template.Name, template.Description);
        }
    }
}
