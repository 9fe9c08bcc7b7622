using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Forms;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using System.Collections.ObjectModel;

namespace BatteryGadget
{
	public class BleDeviceManager
	{
		// デバイス情報を返す
		public Action<BluetoothLEDeviceDisplay[]>   BleDevicesOnEnumerationComplete = x => { };
        public Action<BluetoothLEDeviceDisplay[]>   BleDevicesOnUpdate = x => { };
        public Action                               BleDevicesOnStop = () => { };

		// ウォッチャー
		DeviceWatcher deviceWatcher;

		// フォーム
		Form form;

		// デバイスのリスト
		ObservableCollection<BluetoothLEDeviceDisplay> KnownDevices = new ObservableCollection<BluetoothLEDeviceDisplay>();
		List<DeviceInformation> UnknownDevices = new List<DeviceInformation>();

		public BleDeviceManager(Form f)
		{
			form = f;
		}

		// デバイスの検索作業を開始
		public void StartBleDeviceWatcher()
        {
            // Additional properties we would like about the device.
            string[]    requestedProperties = 
            {
                "System.Devices.Aep.DeviceAddress",
                "System.Devices.Aep.IsConnected",
                "System.Devices.Aep.Bluetooth.Le.IsConnectable",
            };

            // Create a watcher that looks for all bluetooth LE devices
            string  selector = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

            // The AssociationEndpoint kind and the Bluetooth LE protocol id limit the results to
            // LE devices. Each requested property comes back in the device's Properties.
            deviceWatcher = DeviceInformation.CreateWatcher(
                                selector,
                                requestedProperties,
                                DeviceInformationKind.AssociationEndpoint);

            // Register event handlers before starting the watcher.
            deviceWatcher.Added += new TypedEventHandler<DeviceWatcher, DeviceInformation>(DeviceWatcher_Added);
            deviceWatcher.Updated += new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(DeviceWatcher_Updated);
            deviceWatcher.Removed += new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(DeviceWatcher_Removed);
            deviceWatcher.EnumerationCompleted += new TypedEventHandler<DeviceWatcher, object>(DeviceWatcher_EnumerationCompleted);
            deviceWatcher.Stopped += new TypedEventHandler<DeviceWatcher, object>(DeviceWatcher_Stopped);

            // Start the watcher.
            KnownDevices.Clear();
            // The watcher's events arrive on other threads. Each handler marshals to the form's UI
            // thread through Invoke, so the form's handle must already exist when the events
            // start.
            deviceWatcher.Start();
		}

		/// <summary>
		/// Unhooks the handlers before stopping, so a watcher stopped here never reaches
		/// BleDevicesOnStop; only one that stops by itself is started again.
		/// </summary>
		public void StopBleDeviceWatcher()
		{
			if (deviceWatcher != null)
			{
				deviceWatcher.Added -= DeviceWatcher_Added;
				deviceWatcher.Updated -= DeviceWatcher_Updated;
				deviceWatcher.Removed -= DeviceWatcher_Removed;
				deviceWatcher.EnumerationCompleted -= DeviceWatcher_EnumerationCompleted;
				deviceWatcher.Stopped -= DeviceWatcher_Stopped;
				deviceWatcher.Stop();
				deviceWatcher = null;
			}
		}

		// Bluetoothデバイスを取得
		public BluetoothLEDeviceDisplay [] GetBluetoothLEDeviceDisplays()
		{
			return KnownDevices.ToArray();
		}

		// デバイスをリストから検索
		private BluetoothLEDeviceDisplay FindBluetoothLEDeviceDisplay(string id)
		{
			foreach (BluetoothLEDeviceDisplay bleDeviceDisplay in KnownDevices)
			{
				if (bleDeviceDisplay.Id == id)
				{
					return bleDeviceDisplay;
				}
			}
			return null;
		}

		// 不明なデバイスからも検索
		private DeviceInformation FindUnknownDevices(string id)
		{
			foreach (DeviceInformation bleDeviceInfo in UnknownDevices)
			{
				if (bleDeviceInfo.Id == id)
				{
					return bleDeviceInfo;
				}
			}
			return null;
		}

        /// <summary>
        /// A device without a name goes into UnknownDevices and is never reported. Updated moves it
        /// to KnownDevices once it gets a name.
        /// </summary>
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
			form.Invoke((MethodInvoker)delegate
			{
				// The lock is taken on the UI thread, inside Invoke, so handlers already run one
				// at a time. The lock adds protection only against other code that locks this
				// instance.
				lock (this)
				{
					// Protect against race condition if the task runs after the app stopped the deviceWatcher.
					if (sender == deviceWatcher)
					{
						// Make sure device isn't already present in the list.
						if (FindBluetoothLEDeviceDisplay(deviceInfo.Id) == null)
						{
							if (deviceInfo.Name != string.Empty)
							{
								KnownDevices.Add(new BluetoothLEDeviceDisplay(deviceInfo));
							}
							else
							{
								UnknownDevices.Add(deviceInfo);
							}
						}
					}
				}
			}
			);
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
			form.Invoke((MethodInvoker)delegate
			{
				lock (this)
				{
					// Protect against race condition if the task runs after the app stopped the deviceWatcher.
					if (sender == deviceWatcher)
					{
						BluetoothLEDeviceDisplay bleDeviceDisplay = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);
						if (bleDeviceDisplay != null)
						{
							// Device is already being displayed - update UX.
							bleDeviceDisplay.Update(deviceInfoUpdate);
                            
							// The callback gets a snapshot array rather than the live collection,
							// so the receiver can keep it while the lists keep changing.
							BleDevicesOnUpdate(KnownDevices.ToArray());
							// A device that is already known cannot also be in UnknownDevices, so
							// the lookup of unknown devices is skipped.
							return;
						}

						DeviceInformation bleDeviceInfo = FindUnknownDevices(deviceInfoUpdate.Id);
						if (bleDeviceInfo != null)
						{
							bleDeviceInfo.Update(deviceInfoUpdate);
							// If device has been updated with a friendly name it's no longer unknown.
							if (bleDeviceInfo.Name != String.Empty)
							{
								// Nothing calls BleDevicesOnUpdate when a device moves from
								// unknown to known. Listeners only see it on the next update or
								// the next enumeration result.
								KnownDevices.Add(new BluetoothLEDeviceDisplay(bleDeviceInfo));
								UnknownDevices.Remove(bleDeviceInfo);
							}
						}
					}
				}
			}
			);
        }

        /// <summary>
        /// The id is removed from both lists because a device should only ever be in one of them.
        /// </summary>
        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
			form.Invoke((MethodInvoker)delegate
			{
				lock (this)
				{
					// Protect against race condition if the task runs after the app stopped the deviceWatcher.
					if (sender == deviceWatcher)
					{
						// Find the corresponding DeviceInformation in the collection and remove it.
						BluetoothLEDeviceDisplay bleDeviceDisplay = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);
						if (bleDeviceDisplay != null)
						{
							KnownDevices.Remove(bleDeviceDisplay);
						}

						DeviceInformation bleDeviceInfo = FindUnknownDevices(deviceInfoUpdate.Id);
						if (bleDeviceInfo != null)
						{
							UnknownDevices.Remove(bleDeviceInfo);
						}
					}
				}
			}
			);
        }

        /// <summary>
        /// EnumerationCompleted fires once, after the first pass. Devices that appear later are
        /// only added to the list.
        /// </summary>
        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
			form.Invoke((MethodInvoker)delegate
			{
				// Protect against race condition if the task runs after the app stopped the deviceWatcher.
				if (sender == deviceWatcher)
				{
					BleDevicesOnEnumerationComplete(KnownDevices.ToArray());
				}
			}
			);
        }

        private void DeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
			form.Invoke((MethodInvoker)delegate
			{
				// Protect against race condition if the task runs after the app stopped the deviceWatcher.
				if (sender == deviceWatcher)
				{
						BleDevicesOnStop();
					}
			}
			);
        }
    }
}
