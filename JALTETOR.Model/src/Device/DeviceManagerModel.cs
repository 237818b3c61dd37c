/*
 * Keeps a current device and a list of added devices for data binding, raising PropertyChanged
 * whenever either property is set to a different value. Adding or removing items in the list is
 * reported by the ObservableCollection itself, not by this class.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using JALTETOR.Model.Models.Device;

namespace JALTETOR.Model.Device
{
    public class DeviceManagerModel : INotifyPropertyChanged
    {
        private DeviceModel currentDevice;
        /// <summary>
        /// Starts as an empty collection, so AddedDevices is non-null until someone assigns null.
        /// </summary>
        private ObservableCollection<DeviceModel> addedDevices = new ObservableCollection<DeviceModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public DeviceManagerModel()
        {
          
        }

        public DeviceModel CurrentDevice
        {
            get
            {
                return currentDevice;
            }
            set
            {
                // object.Equals copes with null on either side, and setting an equal device raises
                // no event.
                if (!object.Equals(currentDevice, value))
                {
                    currentDevice = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentDevice)));
                }
            }
        }
        public ObservableCollection<DeviceModel> AddedDevices
        {
            get
            {
                return addedDevices;
            }
            set
            {
                if (!object.Equals(AddedDevices, value))
                {
                    addedDevices = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddedDevices)));
                }
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local means an unsubscribe after the null check cannot
            // make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, eventArgs);
            }
        }
    }
}
