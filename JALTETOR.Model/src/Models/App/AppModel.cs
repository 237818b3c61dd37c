using System.ComponentModel;
using PropertyChanged;

namespace JALTETOR.Model.Models.App
{
    /// <summary>
    /// The app's state model.
    /// </summary>
    public class AppModel : INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the app is locked.
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
