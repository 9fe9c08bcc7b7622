/*
 * Keeps the program's settings in two string-keyed dictionaries, which SaveDataManager writes as
 * one indented JSON file and reads back. Load turns any failure into fresh, empty data, while Save
 * lets its errors reach the caller. Window bounds are flattened into the int dictionary under keys
 * made of the window name plus ".Left", ".Top", ".Width" or ".Height". A form is changed on
 * restore only when both keys of a pair are present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Norletix.Tools.Data
{
    /// <summary>
    /// The program's saved settings: named flags and, per window name, its position and size.
    /// </summary>
    public class SaveData
    {
        /// <summary>
        /// The JSON keys are fixed here, so the file keeps "booleans" and "windows" even if the
        /// properties are renamed.
        /// </summary>
        [JsonProperty("booleans")]
        public Dictionary<string, bool> Booleans { get; set; } = new Dictionary<string, bool>();
        [JsonProperty("windows")]
        public Dictionary<string, int> Windows { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// A key that was never set gives defaultValue; for example, GetBoolean("STAND_ALONE_MODE",
        /// true) on empty data gives true.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue = false)
        {
            bool value;
            return Booleans.TryGetValue(key, out value) ? value : defaultValue;
        }

        public void SetBoolean(string key, bool value)
        {
            Booleans[key] = value;
        }

        /// <summary>
        /// For the name "MainForm" this writes "MainForm.Left" and "MainForm.Top", overwriting any
        /// earlier values.
        /// </summary>
        public void SetWindowPosition(string name, Form form)
        {
            Windows[name + ".Left"] = form.Left;
            Windows[name + ".Top"] = form.Top;
        }

        public void RestoreWindowPosition(string name, Form form)
        {
            int left, top;
            // The && means top is read only when left was found; with only one key of the pair
            // saved, the form keeps its current place.
            if (Windows.TryGetValue(name + ".Left", out left) && Windows.TryGetValue(name + ".Top", out top))
            {
                form.Left = left;
                form.Top = top;
            }
        }

        public void SetWindowSize(string name, Form form)
        {
            Windows[name + ".Width"] = form.Width;
            Windows[name + ".Height"] = form.Height;
        }

        public void RestoreWindowSize(string name, Form form)
        {
            int width, height;
            // As with the position, width and height are applied only as a pair.
            if (Windows.TryGetValue(name + ".Width", out width) && Windows.TryGetValue(name + ".Height", out height))
            {
                form.Width = width;
                form.Height = height;
            }
        }
    }

    /// <summary>
    /// Keeps SaveData as one JSON file in the user's application-data folder.
    /// </summary>
    public static class SaveDataManager
    {
        static string FilePath
        {
            get
            {
                // The test helper Gadget.SaveFile builds the same path, so both sides must change
                // together.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BatteryGadget", "SaveData.json");
            }
        }

        /// <summary>
        /// Never null: no file, or one that can't be read, gives empty data.
        /// </summary>
        public static SaveData Load()
        {
            try
            {
                // A file holding the JSON literal null deserializes to null, hence the ??
                // fallback; a missing file or malformed JSON throws and ends up at the catch.
                return JsonConvert.DeserializeObject<SaveData>(File.ReadAllText(FilePath)) ?? new SaveData();
            }
            catch (Exception)
            {
                return new SaveData();
            }
        }

        public static void Save(SaveData saveData)
        {
            // Creating the folder first makes the first save work; CreateDirectory does nothing
            // when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(saveData, Formatting.Indented));
        }
    }
}
