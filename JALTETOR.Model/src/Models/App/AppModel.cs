using System.ComponentModel;
using PropertyChanged;

namespace JALTETOR.Model.Models.App
{
    /// <summary>
    /// AppモデルView。
    /// </summary>
    public class AppModel : INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ロック中かどうか。
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
