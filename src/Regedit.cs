/*
 * Reads and writes per-user registry entries for two purposes. One is a port value under an
 * external monitor's ApiServer key; the other is this program's entry under the Run key, which
 * starts it at login.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace BatteryGadget
{
    internal class Regedit
    {
        public static void SetReg()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Luculent Systems\Bluetooth Battery Monitor\ApiServer");
            // CreateSubKey opens the key, or creates it if missing, and an existing port value is
            // overwritten.
            key.SetValue("port", 9876);
            key.Close();
        }

        public static bool ExistReg()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Luculent Systems\Bluetooth Battery Monitor\ApiServer");
            // A missing key, or a key without a port value, returns false, and RegCheck then
            // writes it.
            if (key == null)
            {
                return false;
            }
            object port = key.GetValue("port");
            key.Close();
            return port != null;
        }

        public static void DeleteReg()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Luculent Systems\Bluetooth Battery Monitor\ApiServer");
        }

        // 自動起動登録
        public static void SetStartup()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            // The value name is the product name and the data is the executable's path, so a moved
            // executable needs registering again.
            key.SetValue(Application.ProductName, Application.ExecutablePath);
            key.Close();
        }

        // 自動起動チェック
        public static bool ExistStartup()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            // Assumes the Run key exists; a missing value means the program is not registered.
            object path = key.GetValue(Application.ProductName);
            key.Close();
            return path != null;
        }

        //自動起動削除
        public static void DeleteStartup()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            // DeleteValue throws when no entry exists, so check ExistStartup before calling.
            key.DeleteValue(Application.ProductName);
            key.Close();
        }
    }
}
