// Stand-in for the Windows Runtime's Bluetooth API: Windows.Devices.Enumeration. The radio and its
// devices are simulated from the file named by BLE_DEVICES_FILE, in the shape of the monitor tool's
// reply: {"devices":[{"name":"Mouse","connected":true,"level":80,"icon":null}]}. An entry's id is its
// position; "name": "" is a device not yet named; a missing or negative level means no battery service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.Advertisement
{
    // BleDeviceManager only names this namespace; an internal type makes it visible to other assemblies.
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown,
        DeviceInterface,
        DeviceContainer,
        Device,
        DeviceInterfaceClass,
        AssociationEndpoint,
        AssociationEndpointContainer,
        AssociationEndpointService,
    }

    internal class BleDeviceEntry
    {
        public string Id;
        public string Name;
        public bool Connected;
        public int Level;
        public string Icon;

        public Dictionary<string, object> ToProperties()
        {
            return new Dictionary<string, object>
            {
                { "System.ItemNameDisplay", Name },
                { "System.Devices.Aep.DeviceAddress", string.Format("00:00:00:00:00:{0:x2}", int.Parse(Id)) },
                { "System.Devices.Aep.IsConnected", Connected },
                { "System.Devices.Aep.Bluetooth.Le.IsConnectable", true },
                { "System.Devices.Icon", Icon },
            };
        }
    }

    internal static class BleDevicesFile
    {
        /// <summary>The devices as the file has them now; null when there is no variable or no file.</summary>
        public static List<BleDeviceEntry> Read()
        {
            string path = Environment.GetEnvironmentVariable("BLE_DEVICES_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            JArray devices = (JArray)JObject.Parse(File.ReadAllText(path))["devices"] ?? new JArray();
            return devices.Select((d, i) => new BleDeviceEntry
            {
                Id = i.ToString(),
                Name = (string)d["name"] ?? "",
                Connected = (bool?)d["connected"] ?? false,
                Level = (int?)d["level"] ?? -1,
                Icon = (string)d["icon"],
            }).ToList();
        }

        public static BleDeviceEntry Find(string id)
        {
            return (Read() ?? new List<BleDeviceEntry>()).FirstOrDefault(d => d.Id == id);
        }
    }

    public class DeviceInformationPairing
    {
        /// <summary>The devices of the file count as paired with this machine.</summary>
        public bool IsPaired
        {
            get { return true; }
        }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(BleDeviceEntry entry)
        {
            Id = entry.Id;
            Properties = entry.ToProperties();
        }

        public string Id { get; private set; }

        public IReadOnlyDictionary<string, object> Properties { get; private set; }
    }

    public class DeviceInformation
    {
        private readonly Dictionary<string, object> properties;

        internal DeviceInformation(BleDeviceEntry entry)
        {
            Id = entry.Id;
            Name = entry.Name;
            properties = entry.ToProperties();
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();

        public IReadOnlyDictionary<string, object> Properties
        {
            get { return properties; }
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }

        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (var property in updateInfo.Properties)
            {
                properties[property.Key] = property.Value;
            }
            Name = (string)properties["System.ItemNameDisplay"];
        }
    }

    /// <summary>
    /// Raises its events on its own thread: Added for each device and EnumerationCompleted, then,
    /// reading the file about once a second, Added, Updated and Removed as devices appear, change and
    /// go. It stops by itself, raising Stopped, when the file it read disappears (the radio is off).
    /// </summary>
    public class DeviceWatcher
    {
        private volatile bool stopping;

        internal DeviceWatcher()
        {
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stopping = true;
        }

        private void Run()
        {
            var seen = new Dictionary<string, BleDeviceEntry>();
            bool hadFile = false;
            bool enumerated = false;
            try
            {
                while (!stopping)
                {
                    List<BleDeviceEntry> now;
                    try
                    {
                        now = BleDevicesFile.Read();
                    }
                    catch (Exception)
                    {
                        // A file caught half written is read again at the next pass.
                        now = seen.Values.ToList();
                    }
                    if (now == null && hadFile)
                    {
                        break;
                    }
                    hadFile = now != null;
                    now = now ?? new List<BleDeviceEntry>();

                    foreach (BleDeviceEntry entry in now)
                    {
                        BleDeviceEntry old;
                        if (!seen.TryGetValue(entry.Id, out old))
                        {
                            Added?.Invoke(this, new DeviceInformation(entry));
                        }
                        else if (old.Name != entry.Name || old.Connected != entry.Connected)
                        {
                            Updated?.Invoke(this, new DeviceInformationUpdate(entry));
                        }
                    }
                    foreach (BleDeviceEntry gone in seen.Values.Where(s => !now.Any(n => n.Id == s.Id)).ToList())
                    {
                        Removed?.Invoke(this, new DeviceInformationUpdate(gone));
                    }
                    seen = now.ToDictionary(n => n.Id);

                    if (!enumerated)
                    {
                        enumerated = true;
                        EnumerationCompleted?.Invoke(this, null);
                    }
                    for (int i = 0; i < 10 && !stopping; i++)
                    {
                        Thread.Sleep(100);
                    }
                }
                Stopped?.Invoke(this, null);
            }
            catch (Exception)
            {
                // A handler that fails (its window is gone) ends the watcher, as the end of the process would.
            }
        }
    }
}
