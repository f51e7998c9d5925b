// Stand-in for UnityEngine.SystemInfo, LayerMask and GUILayout (Unity is not run here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    // The machine the program runs on: a desktop.
    public static class SystemInfo
    {
        static string s_id;

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static string deviceModel
        {
            get
            {
                string model = Read("/sys/devices/virtual/dmi/id/product_name");
                return string.IsNullOrEmpty(model) ? Environment.MachineName : model;
            }
        }

        // A hash of the machine's id, the same on every run.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id != null) return s_id;
                string machine = Read("/etc/machine-id") ?? Environment.MachineName;
                using (var sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine));
                    s_id = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
                return s_id;
            }
        }

        static string Read(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
    }

    // The project's layers: Unity's built-in ones, and each other name the next free user layer (8-31) once named.
    public struct LayerMask
    {
        static readonly List<string> s_layers = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null
        };

        public static int NameToLayer(string layerName)
        {
            int layer = s_layers.IndexOf(layerName);
            if (layer >= 0 || string.IsNullOrEmpty(layerName)) return layer;
            if (s_layers.Count == 32) return -1;
            s_layers.Add(layerName);
            return s_layers.Count - 1;
        }
    }

    // Unity's immediate-mode GUI has no screen here: each control of an OnGUI pass is added to Shown (the controls
    // of a horizontal group on one line), and a button answers true once when the host has set Pressed to its text.
    public static class GUILayout
    {
        static int s_horizontal;

        public static readonly List<string> Shown = new List<string>();
        public static string Pressed { get; set; }

        public static void Label(string text) { Add(text); }

        public static bool Button(string text)
        {
            Add("[" + text + "]");
            if (Pressed != text) return false;
            Pressed = null;
            return true;
        }

        public static void BeginHorizontal()
        {
            if (s_horizontal++ == 0) Shown.Add("");
        }

        public static void EndHorizontal() { s_horizontal = Math.Max(0, s_horizontal - 1); }

        static void Add(string text)
        {
            if (s_horizontal > 0) Shown[Shown.Count - 1] = (Shown[Shown.Count - 1] + " " + text).Trim();
            else Shown.Add(text);
        }
    }
}
