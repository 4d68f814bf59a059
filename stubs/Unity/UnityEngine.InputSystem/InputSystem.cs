// Stand-in for the Input System package: action assets read from .inputactions JSON, maps and actions
// that are enabled or not, bindings and their readable names. No device is read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string path;
        public string action;
        public string effectivePath => path;
    }

    public class InputAction
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        public InputAction(string name = null) { this.name = name; }
        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public bool enabled { get; private set; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        public bool enabled => m_Actions.Any(a => a.enabled);
        public void Enable() => m_Actions.ForEach(a => a.Enable());
        public void Disable() => m_Actions.ForEach(a => a.Disable());
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => maps;

        /// <summary>
        /// Only an exact, case-sensitive name matches here; the package also matches names without
        /// regard to case and accepts a map's id.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            maps.FirstOrDefault(m => m.name == nameOrId) ?? (throwIfNotFound ? throw new ArgumentException("No action map " + nameOrId) : (InputActionMap)null);

        /// <summary>Reads the maps, actions and bindings of an .inputactions file.</summary>
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (var m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]);
                foreach (var a in m["actions"] ?? new JArray()) map.m_Actions.Add(new InputAction((string)a["name"]));
                // Composite bindings and their parts become plain bindings with only path and
                // action here; the package keeps their composite flags and part names.
                foreach (var b in m["bindings"] ?? new JArray())
                    map.m_Actions.Find(a => a.name == (string)b["action"])?.m_Bindings.Add(new InputBinding { path = (string)b["path"], action = (string)b["action"] });
                asset.maps.Add(map);
            }
            return asset;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) { var r = CreateInstance<InputActionReference>(); r.action = action; return r; }
    }

    public static class InputControlPath
    {
        [Flags] public enum HumanReadableStringOptions { None = 0, OmitDevice = 2 }

        /// <summary>"&lt;Keyboard&gt;/leftShift" reads "Left Shift [Keyboard]", or "Left Shift" without the device.</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            if (string.IsNullOrEmpty(path)) return "";
            var device = Regex.Match(path, "<([^>]+)>").Groups[1].Value;
            var control = path.Substring(path.LastIndexOf('/') + 1);
            // Readable names come from splitting the last path part at its capitals, not from the
            // control layouts' display names the package uses. A usage such as {LeftHand} is
            // therefore dropped here.
            control = Regex.Replace(control, "(?<=[a-z0-9])([A-Z])", " $1");
            control = control.Length > 0 ? char.ToUpperInvariant(control[0]) + control.Substring(1) : control;
            return (options & HumanReadableStringOptions.OmitDevice) != 0 || device == "" ? control : $"{control} [{device}]";
        }
    }
}

namespace UnityEngine.InputSystem.XR
{
    /// <summary>Follows the headset when enabled; here only the enabled state is kept.</summary>
    public class TrackedPoseDriver : MonoBehaviour { }
}
