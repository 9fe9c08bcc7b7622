/*
 * Wraps a Windows DeviceInformation for a Bluetooth LE device so bindings can read its id, name,
 * pairing and connection flags, icon and raw properties. Update applies an enumeration change to
 * the wrapped object and then raises PropertyChanged for every exposed property, since any of them
 * may have changed. GetBatteryVolume opens the device by Id, finds the GATT battery service and
 * its level characteristic, reads that uncached and returns the first byte, or -1 on any failure.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using System.ComponentModel;
using Windows.Storage.Streams;
using System.Threading.Tasks;

namespace BatteryGadget
{
    public class BluetoothLEDeviceDisplay : INotifyPropertyChanged
    {
        public BluetoothLEDeviceDisplay(DeviceInformation deviceInfoIn)
        {
            DeviceInformation = deviceInfoIn;
        }

        /// <summary>
        /// The private setter keeps the same instance, which Update changes in place.
        /// </summary>
        public DeviceInformation DeviceInformation { get; private set; }

        public String Id
        {
            get
            {
                return DeviceInformation.Id;
            }
        }

        public String Name
        {
            get
            {
                return DeviceInformation.Name;
            }
        }

        public Boolean IsPaired
        {
            get
            {
                return DeviceInformation.Pairing.IsPaired;
            }
        }

        public Boolean IsConnected
        {
            get
            {
                // The property may be absent or null; TryGetValue leaves null for a missing key, and
                // the nullable cast plus "== true" turns both into false instead of throwing.
                DeviceInformation.Properties.TryGetValue("System.Devices.Aep.IsConnected", out object value);
                return (bool?)value == true;
            }
        }

        public Boolean IsConnectable
        {
            get
            {
                // Same pattern as IsConnected: an absent or null property reads as false.
                DeviceInformation.Properties.TryGetValue("System.Devices.Aep.Bluetooth.Le.IsConnectable", out object value);
                return (bool?)value == true;
            }
        }

        public IReadOnlyDictionary<String, Object> Properties
        {
            get
            {
                return DeviceInformation.Properties;
            }
        }

        public String Icon
        {
            get
            {
                // Returns null when the device reports no icon value or no icon property.
                DeviceInformation.Properties.TryGetValue("System.Devices.Icon", out object value);
                return (string)value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            // The wrapped object is updated first so that handlers reading properties during the
            // notifications below see the new values.
            DeviceInformation.Update(deviceInfoUpdate);

            // Each name must match its property exactly or bound views will not refresh; a newly
            // added property needs its own call here.
            OnPropertyChanged("Id");
            OnPropertyChanged("Name");
            OnPropertyChanged("DeviceInformation");
            OnPropertyChanged("IsPaired");
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("Properties");
            OnPropertyChanged("IsConnectable");
            OnPropertyChanged("Icon");
        }

        protected void OnPropertyChanged(String name)
        {
            // Does nothing when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        // Gatt serviceUuids
        //  battery    0000180f-0000-1000-8000-00805f9b34fb
        // Gatt characteristicUuids
        //  battery_level = 00002a19 - 0000 - 1000 - 8000 - 00805f9b34fb uint8

        public async Task<int> GetBatteryVolume()
        {
            // -1 means no reading; a successful read returns 0 to 255 from a single byte.
            var ret = -1;
            BluetoothLEDevice bluetoothLeDevice = null;
            GattDeviceService service = null;

            try
            {
                // If FromIdAsync yields null, the next call throws and the outer catch leaves the
                // result at -1.
                bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(this.Id);
                var result = await bluetoothLeDevice.GetGattServicesForUuidAsync(new Guid("0000180f-0000-1000-8000-00805f9b34fb"));
                Console.WriteLine("result.Status = " + result.Status);
                if (result.Status == GattCommunicationStatus.Success)
                {
                    // Only the first matching service is used, even when several are returned.
                    service = result.Services != null && result.Services.Count > 0 ? result.Services[0] : null;
                    if (service != null)
                    {
                        var characteristicsResult = await service.GetCharacteristicsForUuidAsync(new Guid("00002a19-0000-1000-8000-00805f9b34fb"));
                        if (characteristicsResult.Status == GattCommunicationStatus.Success)
                        {
                            // Each battery level characteristic is tried in turn; the first
                            // successful read returns, while a failed, timed out or disconnected
                            // one is logged and the loop moves on.
                            foreach (var characteristic in characteristicsResult.Characteristics)
                            {
                                Console.WriteLine("Characteristics UUID = " + characteristic.Uuid);
                                Console.WriteLine("reading value...");
                                try
                                {
                                    // Avoids starting a read while the device is not connected.
                                    if (bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                                    {
                                        var readResultTask = characteristic.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask();
                                        // Blocks the calling thread for up to 500 ms instead of
                                        // awaiting; on timeout the read is not cancelled and this
                                        // characteristic counts as failed.
                                        if (readResultTask.Wait(500))
                                        {
                                            if (readResultTask.Result.Status == GattCommunicationStatus.Success)
                                            {
                                                var resultBuffer = readResultTask.Result.Value;
                                                var values = new byte[resultBuffer.Length];
                                                DataReader.FromBuffer(resultBuffer).ReadBytes(values);
                                                // Battery Level is a single uint8 value, so only the
                                                // first byte is used; an empty buffer throws here
                                                // and is caught below.
                                                var batteryLevel = values[0];
                                                Console.WriteLine("battery level = " + batteryLevel);
                                                return batteryLevel;
                                            }

                                            // read failed.
                                        }
                                        else
                                        {
                                            // timeout
                                            Console.WriteLine("timeout.");
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("device disconnected.");
                                    }
                                }
                                catch (Exception ee)
                                {
                                    Console.WriteLine(ee);
                                    // Result throws an AggregateException, so the inner exception
                                    // carries the actual cause.
                                    if (ee.InnerException != null)
                                    {
                                        Console.WriteLine(ee.InnerException);
                                    }
                                }
                                // failed
                                Console.WriteLine("exit.");
                            }
                        }
                    }
                    else
                    {
                        // Reached when the lookup succeeded but returned no service; the method
                        // then falls through to -1.
                        Console.WriteLine("not find battery service");
                        // service error
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                // Every path, a read that returns included, releases the service and the device,
                // which otherwise keep their connection open.
                service?.Dispose();
                bluetoothLeDevice?.Dispose();
            }
            // Reached only when no characteristic produced a value.
            return ret;
        }
    }
}
