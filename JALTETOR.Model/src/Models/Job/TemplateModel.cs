/*
 * Holds a job template's identifier, name and description, set once by the constructor and
 * read-only afterwards.
 */
namespace JALTETOR.Model.Models.Job
{
    public class TemplateModel
    {
        public TemplateModel(string id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }

        public string Description
        { get; }

        public string Id
        { get; }

        public string Name
        { get; }
    }
}
