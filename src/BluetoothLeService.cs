/*
 * Keeps one shared Bluetooth LE link for all pages: a device watcher fills Devices, with each
 * callback queued onto the UI dispatcher, and Connect releases any earlier link, opens the device,
 * searches its GATT services for a notify and write characteristic pair and turns notifications
 * on. Each notification is decoded as UTF-8 and raised through the receive event, and the device's
 * connection changes are raised on the UI thread. WriteData sends a command over the write
 * characteristic in PDU-sized pieces, so Connect must succeed first. DisConnect releases the
 * characteristics, session, services and device, and Connect calls it before starting and on every
 * failure.
 */
using DaltaRen.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace DaltaRen
{
    /// <summary>
    /// Bluetooth LE link to an instrument. A device watcher lists the LE devices in Devices; Connect
    /// opens the GATT service that has a notifying and a writable characteristic, the first
    /// carries the instrument's text and the second takes the command lines.
    /// </summary>
    internal class BluetoothLeService : BaseService
    {
        /// <summary>
        /// Created on first use by GetInstance; the constructor is private, so every caller gets
        /// this one object and its one Devices list.
        /// </summary>
        private static BluetoothLeService uniqueInstance;
        private static readonly object locker = new object();

        // Properties DeviceMDL reads from DeviceInformation.Properties.
        private static readonly string[] requestedProperties =
        {
            "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.Bluetooth.Le.IsConnectable"
        };
        /// <summary>
        /// AQS filter for the watcher, so it reports only association endpoints whose protocol id
        /// matches this value.
        /// </summary>
        private const string BluetoothLeProtocol = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        /// <summary>
        /// Set at construction to the WPF application's dispatcher, or to the current thread's
        /// dispatcher when there is no Application.
        /// </summary>
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// The current watcher; the handlers compare their sender with it, so callbacks from a
        /// replaced watcher are ignored.
        /// </summary>
        private DeviceWatcher deviceWatcher;
        private BluetoothLEDevice bluetoothLeDevice;
        private GattSession gattSession;
        /// <summary>
        /// Kept so DisConnect can dispose every service that Connect opened, not just the one it
        /// used.
        /// </summary>
        private IReadOnlyList<GattDeviceService> gattServices;
        private GattCharacteristic notifyCharacteristic;
        private GattCharacteristic writeCharacteristic;

        private BluetoothLeService()
        {
            dispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public static BluetoothLeService GetInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test keeps two threads that both saw null from creating two instances.
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new BluetoothLeService();
                    }
                }
            }
            return uniqueInstance;
        }

        /// <summary>
        /// Starts the watcher, or starts it again once it has stopped; a running one is left alone.
        /// </summary>
        public override void StartScan()
        {
            if (deviceWatcher == null)
            {
                IninDeviceWatcher();
            }
            else if (deviceWatcher.Status == DeviceWatcherStatus.Stopped || deviceWatcher.Status == DeviceWatcherStatus.Aborted)
            {
                deviceWatcher.Start();
            }
        }

        /// <summary>
        /// Stops the current watcher, empties Devices and starts a new watcher.
        /// </summary>
        public override void IninDeviceWatcher()
        {
            // Unsubscribing the old watcher stops new callbacks; callbacks it has already queued
            // are dropped by the sender check in the handlers.
            StopDeviceWatcher();
            Devices.Clear();

            deviceWatcher = DeviceInformation.CreateWatcher(BluetoothLeProtocol, requestedProperties,
                DeviceInformationKind.AssociationEndpoint);
            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Updated += DeviceWatcher_Updated;
            deviceWatcher.Removed += DeviceWatcher_Removed;
            deviceWatcher.Start();
        }

        private void StopDeviceWatcher()
        {
            if (deviceWatcher == null)
                return;
            deviceWatcher.Added -= DeviceWatcher_Added;
            deviceWatcher.Updated -= DeviceWatcher_Updated;
            deviceWatcher.Removed -= DeviceWatcher_Removed;
            // Stop is called only in the two states in which the watcher is running; in any other
            // state it is simply dropped.
            if (deviceWatcher.Status == DeviceWatcherStatus.Started || deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                deviceWatcher.Stop();
            deviceWatcher = null;
        }

        private DeviceMDL FindDevice(string id)
        {
            return Devices.FirstOrDefault(d => d.Id == id);
        }

        // The watcher calls back on a worker thread; Devices is bound to the pages' lists, so it
        // changes on the UI thread only.
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            // Besides the name check, FindDevice keeps an Id that is reported twice from being
            // listed twice.
            dispatcher.InvokeAsync(() =>
            {
                // An instrument is chosen by its name, so devices without one are not listed.
                if (sender == deviceWatcher && !string.IsNullOrEmpty(deviceInfo.Name) && FindDevice(deviceInfo.Id) == null)
                    Devices.Add(new DeviceMDL(deviceInfo));
            });
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            dispatcher.InvokeAsync(() =>
            {
                if (sender == deviceWatcher)
                    FindDevice(deviceInfoUpdate.Id)?.Update(deviceInfoUpdate);
            });
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            dispatcher.InvokeAsync(() =>
            {
                // An update for an Id that is not listed, for example a nameless device, finds
                // nothing and is ignored.
                DeviceMDL device = FindDevice(deviceInfoUpdate.Id);
                if (sender == deviceWatcher && device != null)
                    Devices.Remove(device);
            });
        }

        /// <summary>
        /// id is DeviceMDL.Id. True once the notifications of the device's data characteristic
        /// are on; any failure leaves the service disconnected and gives false.
        /// </summary>
        public override async Task<bool> Connect(string id)
        {
            // Releases the previous device and its handlers before the fields are overwritten, so
            // two links are never held at once.
            DisConnect();
            try
            {
                bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(id);
                if (bluetoothLeDevice == null)
                    return false;

                // Uncached makes Windows read the services from the device rather than from its
                // cache.
                GattDeviceServicesResult services = await bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                if (services.Status == GattCommunicationStatus.Success)
                {
                    // Stored before the search so the services are disposed even when none of them
                    // has a usable pair.
                    gattServices = services.Services;
                    foreach (GattDeviceService service in services.Services)
                    {
                        GattCharacteristicsResult result = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                        if (result.Status != GattCommunicationStatus.Success)
                            continue;
                        // Both characteristics must come from the same service; the first service
                        // with both wins. If service A has only Notify and service B has Notify
                        // and Write, B is used.
                        var notify = result.Characteristics.FirstOrDefault(c =>
                            c.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify));
                        var write = result.Characteristics.FirstOrDefault(c =>
                            c.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write) ||
                            c.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse));
                        if (notify != null && write != null)
                        {
                            notifyCharacteristic = notify;
                            writeCharacteristic = write;
                            break;
                        }
                    }
                }

                // Still null when no service had a pair, so the code falls through to the final
                // DisConnect and returns false.
                if (notifyCharacteristic != null)
                {
                    // Writing Notify to the client configuration descriptor makes the device start
                    // sending ValueChanged notifications.
                    GattCommunicationStatus status = await notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                        GattClientCharacteristicConfigurationDescriptorValue.Notify);
                    if (status == GattCommunicationStatus.Success)
                    {
                        // The session supplies the MaxPduSize that WriteData uses to size its
                        // pieces.
                        gattSession = await GattSession.FromDeviceIdAsync(bluetoothLeDevice.BluetoothDeviceId);
                        notifyCharacteristic.ValueChanged += Characteristic_ValueChanged;
                        bluetoothLeDevice.ConnectionStatusChanged += Device_ConnectionStatusChanged;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                StringHelper.TraceLine("BLE connect failed: " + ex.Message);
            }
            // Reached on every failure, including exceptions, so no half-opened state stays
            // behind.
            DisConnect();
            return false;
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Each notification is decoded and raised on its own, so one line from the instrument
            // can arrive over several events.
            byte[] data = Utilities.ReadBufferToBytes(args.CharacteristicValue);
            InvokeReceiveProcess(Encoding.UTF8.GetString(data));
        }

        // The pages' state handlers change their views, so the event is raised on the UI thread.
        private void Device_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            DeviceConnStatus state = sender.ConnectionStatus == BluetoothConnectionStatus.Connected
                ? DeviceConnStatus.Connected : DeviceConnStatus.Disconnected;
            // Queued with InvokeAsync, so the callback thread does not wait for the UI.
            dispatcher.InvokeAsync(() => InvokeConnectState(state));
        }

        public override void DisConnect()
        {
            // Handlers are removed before the references are cleared, because afterwards they
            // could no longer be unsubscribed.
            if (notifyCharacteristic != null)
                notifyCharacteristic.ValueChanged -= Characteristic_ValueChanged;
            if (bluetoothLeDevice != null)
                bluetoothLeDevice.ConnectionStatusChanged -= Device_ConnectionStatusChanged;
            notifyCharacteristic = null;
            writeCharacteristic = null;
            gattSession?.Dispose();
            gattSession = null;
            if (gattServices != null)
                foreach (GattDeviceService service in gattServices)
                    service.Dispose();
            gattServices = null;
            // Windows closes the link once the device and all its GATT services are released.
            bluetoothLeDevice?.Dispose();
            bluetoothLeDevice = null;
        }

        /// <summary>
        /// Writes the text in pieces that fit one attribute PDU; false when not connected or a
        /// piece is refused.
        /// </summary>
        public override async Task<bool> WriteData(string data)
        {
            // A local copy, so a DisConnect that runs during the awaits below does not null the
            // characteristic this call is using.
            GattCharacteristic characteristic = writeCharacteristic;
            if (characteristic == null)
                return false;

            StringHelper.TraceLine("BLE >> " + data);
            // When the characteristic allows WriteWithoutResponse, that option is used even if
            // Write is also allowed.
            bool withResponse = !characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse);
            GattWriteOption option = withResponse ? GattWriteOption.WriteWithResponse : GattWriteOption.WriteWithoutResponse;
            // Three bytes of each PDU hold the opcode and the handle.
            int chunk = Math.Max(20, (gattSession?.MaxPduSize ?? 23) - 3);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            try
            {
                // A 50-byte text with 20-byte pieces goes out as 20, 20 and 10 bytes; an empty
                // text writes nothing and returns true.
                for (int offset = 0; offset < bytes.Length; offset += chunk)
                {
                    var writer = new DataWriter();
                    writer.WriteBytes(bytes.Skip(offset).Take(chunk).ToArray());
                    GattCommunicationStatus status = await characteristic.WriteValueAsync(writer.DetachBuffer(), option);
                    // Stops at the first refused piece; the pieces before it have already been
                    // sent.
                    if (status != GattCommunicationStatus.Success)
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                StringHelper.TraceLine("BLE write failed: " + ex.Message);
                return false;
            }
        }

        public override DeviceConnStatus GetConnectStatus()
        {
            BluetoothLEDevice device = bluetoothLeDevice;
            // Connected only when a device is open, notifications were set up and Windows also
            // reports the device as connected.
            if (device != null && notifyCharacteristic != null && device.ConnectionStatus == BluetoothConnectionStatus.Connected)
                return DeviceConnStatus.Connected;
            return DeviceConnStatus.Disconnected;
        }
    }
}
