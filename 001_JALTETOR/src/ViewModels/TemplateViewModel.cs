using JALTETOR.Model.Models.Job;

namespace JALTETOR.ViewModels
{
    /// <summary>
    /// A job template as a list shows it.
    /// </summary>
    public class TemplateViewModel : BaseViewModel
    {
        private TemplateModel _template;

        public TemplateModel Template
        {
            get => _template;
            set
            {
                if (Equals(_template, value)) return;
                _template = value;
                OnPropertyChanged();
            }
        }
    }
}
