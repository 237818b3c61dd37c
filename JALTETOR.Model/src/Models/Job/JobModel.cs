/*
 * Plain data holder for a job: identity, name and template are fixed at construction, only the
 * active flag can change.
 */
namespace JALTETOR.Model.Models.Job;


public class JobModel
{
    public JobModel(string id, string name, bool isActive, TemplateModel template)
    {
        Id = id;
        Name = name;
        IsActive = isActive;
        Template = template;
    }
    public string Id { get; }
    public bool IsActive { get; set; }
    public string Name { get; }
    public TemplateModel Template { get; }
}
