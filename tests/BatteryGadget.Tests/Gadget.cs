/*
 * Test harness around MainForm: the constructor resets the shared host state and builds the form,
 * Start shows it, and Pump runs the message loop until a condition holds, by default for up to ten
 * seconds. Private fields and methods of the form and its rows are read and invoked by reflection
 * through Get and Call. A modal dialog blocks the calling test inside ShowDialog, so a form timer
 * hands each open modal to the next step queued with OnDialogs. MonitorApi answers the tool's HTTP
 * endpoint on a background thread with whatever body and status the test sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryGadget.Tests
{
    /// <summary>
    /// MainForm started as Program starts it, on this thread, with the host state the tests share
    /// (settings file, registry keys, devices file) reset first.
    /// </summary>
    public sealed class Gadget : IDisposable
    {
        public const string ApiServerKey = @"SOFTWARE\Luculent Systems\Bluetooth Battery Monitor\ApiServer";
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        // The name of the Run value: Application.ProductName as the program sees it.
        public const string Product = "BatteryGadget";
        /// <summary>
        /// The same path that SaveDataManager uses, so deleting or writing it here sets what the
        /// form loads.
        /// </summary>
        public static readonly string SaveFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BatteryGadget", "SaveData.json");

        public MainForm Form;
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Steps run in the order they were queued, one step for each modal that appears while
        /// steps remain.
        /// </summary>
        private readonly Queue<Action<Form>> dialogSteps = new Queue<Action<Form>>();
        private readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer { Interval = 100 };

        /// <summary>Clears the saved state; settings is the SaveData JSON to start with, if any.</summary>
        public static void Reset(string settings = null, bool apiServerPort = true, string devices = null)
        {
            // Installs a Windows Forms synchronization context on this thread, so awaits that
            // resume here are posted back to it and run during Application.DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            File.Delete(SaveFile);
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
                File.WriteAllText(SaveFile, settings);
            }
            // The false argument keeps a missing key from throwing, so Reset works on a clean
            // machine.
            Registry.CurrentUser.DeleteSubKeyTree(ApiServerKey, false);
            if (apiServerPort)
            {
                // The port MonitorApi listens on; passing apiServerPort: false leaves the key
                // absent.
                Registry.CurrentUser.CreateSubKey(ApiServerKey).SetValue("port", 9876);
            }
            // CreateSubKey opens the Run key or creates it, so DeleteValue always has a key; its
            // false argument tolerates a missing value.
            Registry.CurrentUser.CreateSubKey(RunKey).DeleteValue(Product, false);
            // Null removes the variable, and then the stub's BleDevicesFile.Read returns null, as
            // if there were no radio.
            Environment.SetEnvironmentVariable("BLE_DEVICES_FILE", devices);
        }

        public Gadget(string settings = null, bool apiServerPort = true, string devices = null)
        {
            Reset(settings, apiServerPort, devices);
            // The tick fires inside the dialog's own message loop while ShowDialog blocks the
            // test; a modal that appears once the queue is empty stays open.
            dialogTimer.Tick += (s, e) =>
            {
                Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (modal != null && dialogSteps.Count > 0)
                {
                    dialogSteps.Dequeue()(modal);
                }
            };
            dialogTimer.Start();
            // Built after Reset, so the form is created over the cleared settings file, registry
            // and variable.
            Form = new MainForm();
        }

        public Gadget Start()
        {
            Form.Show();
            // Handles the messages the Show call queued once, before the test goes on.
            Application.DoEvents();
            return this;
        }

        /// <summary>Acts on the next modal dialogs in turn; message boxes are noted and closed.</summary>
        public void OnDialogs(params Action<Form>[] steps)
        {
            foreach (var step in steps) dialogSteps.Enqueue(step);
        }

        public void CloseMessage(Form box)
        {
            // Reads the text through the private field msgbox_text, which Get finds by walking the
            // box's class and its base classes.
            Messages.Add(Get<string>(box, "msgbox_text"));
            box.Close();
        }

        /// <summary>
        /// The condition is checked before the timeout, so a condition that holds always wins; with
        /// 20 ms sleeps, the default 10000 ms allows about 500 passes.
        /// </summary>
        public static void Pump(Func<bool> until, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!until())
            {
                Assert(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition) throw new Xunit.Sdk.XunitException(message);
        }

        public BatteryStatus[] Rows
        {
            // The field holds every row; only visible ones count as shown.
            get { return Get<BatteryStatus[]>(Form, "status").Where(r => r.Visible).ToArray(); }
        }

        public static string RowText(BatteryStatus row)
        {
            return Get<Label>(row, "label_name").Text + " " + Get<Label>(row, "label_vol").Text;
        }

        public string[] RowTexts
        {
            get { return Rows.Select(RowText).ToArray(); }
        }

        public string TrayText
        {
            get { return Get<NotifyIcon>(Form, "notifyIcon").Text; }
        }

        public string Message
        {
            // Null when the label is hidden, so tests can assert that no message is shown.
            get { Label label = Get<Label>(Form, "label_message"); return label.Visible ? label.Text : null; }
        }

        public SettingData Settings
        {
            get { return Get<SettingData>(Form, "settingData"); }
        }

        public object Call(string method, params object[] args)
        {
            return Call(Form, method, args);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // GetMethod looks up by name alone, so an overloaded name throws
            // AmbiguousMatchException. Invoke wraps any exception the method throws in a
            // TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static T Get<T>(object target, string field)
        {
            // Walks up the base types because GetField with these flags does not return private
            // fields declared in a base class.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(field);
        }

        public static BluetoothBatteryInfo Device(string name, int level, bool connected = true)
        {
            return new BluetoothBatteryInfo { name = name, level = level, connected = connected };
        }

        /// <summary>Writes a devices file in the monitor tool's reply shape and returns its path.</summary>
        public static string DevicesFile(string json, string path = null)
        {
            // GetTempFileName creates a new empty file; when a path is given, that file is
            // rewritten in place, and the watcher picks up the change on its next pass.
            path = path ?? Path.GetTempFileName();
            File.WriteAllText(path, json);
            return path;
        }

        public void Dispose()
        {
            dialogTimer.Dispose();
            // Stops the BLE watcher, if the form made one, before the form its events report to is
            // disposed.
            BleDeviceManager manager = Get<BleDeviceManager>(Form, "bleDeviceManager");
            if (manager != null) manager.StopBleDeviceWatcher();
            if (!Form.IsDisposed) Form.Dispose();
            // Clears the variable so the next test starts with no devices file.
            Environment.SetEnvironmentVariable("BLE_DEVICES_FILE", null);
        }
    }

    /// <summary>The monitor tool's local API as the client sees it: 127.0.0.1:9876, one reply for every request.</summary>
    public sealed class MonitorApi : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Volatile because the listener thread reads Status and Body on each request while a test
        /// may change them.
        /// </summary>
        public volatile int Status = 200;
        public volatile string Body;

        public MonitorApi(string body)
        {
            Body = body;
            // The fixed port 9876 matches the value Reset writes; a second listener on it would
            // fail to start, and tests run one at a time under the assembly-wide setting.
            listener.Prefixes.Add("http://127.0.0.1:9876/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives; Close in Dispose makes it
                        // throw, and the catch ends the thread.
                        HttpListenerContext context = listener.GetContext();
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Body);
                        context.Response.StatusCode = Status;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
