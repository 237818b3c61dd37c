using JALTETOR.Model.Models.Job;

namespace JALTETOR.ViewModels
{
    /// <summary>
    /// A job of the device as a list shows it.
    /// </summary>
    public class JobViewModel : BaseViewModel
    {
        private JobModel _job;

        public JobModel Job
        {
            get => _job;
            set
            {
                if (Equals(_job, value)) return;
                _job = value;
                OnPropertyChanged();
            }
        }
    }
}
