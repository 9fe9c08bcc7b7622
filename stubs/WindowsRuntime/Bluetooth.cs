// Stand-in for the Windows Runtime's Bluetooth API: Windows.Devices.Bluetooth and its GATT types.
// A device is read from the file named by BLE_DEVICES_FILE at each call (see Enumeration.cs); only a
// device with a level has the battery service, whose level characteristic reads that level as one byte.
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected,
    }

    public enum BluetoothCacheMode
    {
        Cached,
        Uncached,
    }

    public class BluetoothLEDevice : IDisposable
    {
        internal static readonly Guid BatteryService = new Guid("0000180f-0000-1000-8000-00805f9b34fb");
        internal static readonly Guid BatteryLevel = new Guid("00002a19-0000-1000-8000-00805f9b34fb");

        private readonly BleDeviceEntry entry;

        private BluetoothLEDevice(BleDeviceEntry entry)
        {
            this.entry = entry;
        }

        public BluetoothConnectionStatus ConnectionStatus
        {
            get { return entry.Connected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected; }
        }

        /// <summary>The device as the file has it now; null when it is gone.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return new AsyncOperation<BluetoothLEDevice>(() =>
            {
                BleDeviceEntry entry = BleDevicesFile.Find(deviceId);
                return entry == null ? null : new BluetoothLEDevice(entry);
            });
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            return new AsyncOperation<GattDeviceServicesResult>(() =>
            {
                var services = new List<GattDeviceService>();
                // In this stub the query always reports Success, with the service present only for
                // a non-negative level, even when the device is not connected; the Windows Runtime
                // can report Unreachable.
                if (serviceUuid == BatteryService && entry.Level >= 0)
                {
                    services.Add(new GattDeviceService(entry.Id));
                }
                return new GattDeviceServicesResult(GattCommunicationStatus.Success, services);
            });
        }

        /// <summary>The file holds no connection, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable,
        ProtocolError,
        AccessDenied,
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; private set; }

        public IReadOnlyList<GattDeviceService> Services { get; private set; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; private set; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; private set; }
    }

    public class GattReadResult
    {
        internal GattReadResult(GattCommunicationStatus status, IBuffer value)
        {
            Status = status;
            Value = value;
        }

        public GattCommunicationStatus Status { get; private set; }

        public IBuffer Value { get; private set; }
    }

    public class GattDeviceService : IDisposable
    {
        private readonly string deviceId;

        internal GattDeviceService(string deviceId)
        {
            this.deviceId = deviceId;
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            return new AsyncOperation<GattCharacteristicsResult>(() =>
            {
                var characteristics = new List<GattCharacteristic>();
                if (characteristicUuid == BluetoothLEDevice.BatteryLevel)
                {
                    characteristics.Add(new GattCharacteristic(deviceId, characteristicUuid));
                }
                return new GattCharacteristicsResult(GattCommunicationStatus.Success, characteristics);
            });
        }

        public void Dispose()
        {
        }
    }

    public class GattCharacteristic
    {
        private readonly string deviceId;

        internal GattCharacteristic(string deviceId, Guid uuid)
        {
            this.deviceId = deviceId;
            Uuid = uuid;
        }

        public Guid Uuid { get; private set; }

        /// <summary>One byte: the level in the file at the time of the read.</summary>
        public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            // The cache mode is ignored in this stub, so every read takes the level from the file;
            // in the Windows Runtime, Cached may return a value the system holds without reaching
            // the device.
            return new AsyncOperation<GattReadResult>(() =>
            {
                BleDeviceEntry entry = BleDevicesFile.Find(deviceId);
                if (entry == null || entry.Level < 0)
                {
                    return new GattReadResult(GattCommunicationStatus.Unreachable, null);
                }
                return new GattReadResult(GattCommunicationStatus.Success, new Windows.Storage.Streams.Buffer(new[] { (byte)entry.Level }));
            });
        }
    }
}
