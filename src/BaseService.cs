using DaltaRen.Model;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DaltaRen
{
    public delegate void ReceiveDataEvent(string data);

    public delegate void DeviceConnectStateEvent(DeviceConnStatus state);

    public enum DeviceConnStatus
    {
        Connected,
        Disconnected
    }

    /// <summary>
    /// One link to an instrument (serial port or Bluetooth LE). The pages send command lines with
    /// WriteData and get the instrument's text through receiveDataEvent.
    /// </summary>
    public abstract class BaseService
    {
        public event ReceiveDataEvent receiveDataEvent;

        public event DeviceConnectStateEvent deviceConnectStateEvent;

        /// <summary>
        /// Devices found by the service's scan; the pages bind their device list to it.
        /// </summary>
        public ObservableCollection<DeviceMDL> Devices { get; } = new ObservableCollection<DeviceMDL>();

        public abstract Task<bool> Connect(string id);

        public abstract void DisConnect();

        public abstract Task<bool> WriteData(string data);

        public abstract DeviceConnStatus GetConnectStatus();

        /// <summary>
        /// Starts looking for devices. A link without discovery has none to list.
        /// </summary>
        public virtual void StartScan()
        {
            IninDeviceWatcher();
        }

        /// <summary>
        /// Drops the devices found so far and looks again.
        /// </summary>
        public virtual void IninDeviceWatcher()
        {
            Devices.Clear();
        }

        protected void InvokeReceiveProcess(string data)
        {
            receiveDataEvent?.Invoke(data);
        }

        protected void InvokeConnectState(DeviceConnStatus state)
        {
            deviceConnectStateEvent?.Invoke(state);
        }
    }
}
