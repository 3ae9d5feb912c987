// Stand-in for the Rewired input asset: ReInput.players.GetPlayer(0) once the "Rewired Input
// Manager" prefab's InputManager exists; a Player's buttons and axes by action name, fed from the
// player stand-in's typed input; a default keyboard map for the help labels; ControlMapper.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class Controller
    {
        public ControllerType type { get; internal set; }
        public string name { get; internal set; }
        public int id { get; internal set; }
    }

    public class ActionElementMap
    {
        public string actionDescriptiveName { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public ControllerType controllerType { get; internal set; }
    }

    /// <summary>The component of the "Rewired Input Manager" prefab: while it lives, input is ready.</summary>
    public class InputManager : MonoBehaviour
    {
        void Awake() { ReInput.manager = this; ReInput.player0.Clear(); }
        void OnDestroy() { if (ReInput.manager == this) ReInput.manager = null; }
    }

    public static class ReInput
    {
        internal static InputManager manager;
        internal static readonly Player player0 = new Player(0);
        public static bool isReady => manager;
        public static PlayerHelper players { get; } = new PlayerHelper();

        public class PlayerHelper
        {
            public Player GetPlayer(int id)
            {
                if (!isReady) throw new InvalidOperationException("Rewired is not initialized: no Rewired Input Manager in the scene.");
                return id == 0 ? player0 : null;
            }
        }

        // ---- the typed input of the player stand-in ----
        /// <summary>The action names the game asks for, with the default keyboard (or mouse) elements bound to them.</summary>
        public static readonly Dictionary<string, (ControllerType type, string[] elements)> DefaultMap = new Dictionary<string, (ControllerType, string[])>
        {
            { "Horizontal", (ControllerType.Keyboard, new[] { "D", "A" }) }, { "Vertical", (ControllerType.Keyboard, new[] { "W", "S" }) },
            { "Mouse X", (ControllerType.Mouse, new[] { "Mouse Horizontal" }) }, { "Mouse Y", (ControllerType.Mouse, new[] { "Mouse Vertical" }) },
            { "Mouse ScrollWheel", (ControllerType.Mouse, new[] { "Mouse Wheel" }) },
            { "Fire1", (ControllerType.Mouse, new[] { "Left Mouse Button" }) }, { "Fire2", (ControllerType.Mouse, new[] { "Right Mouse Button" }) },
            { "Fire3", (ControllerType.Keyboard, new[] { "E" }) }, { "Jump", (ControllerType.Keyboard, new[] { "Space" }) },
            { "Crouch", (ControllerType.Keyboard, new[] { "Left Control" }) }, { "Block", (ControllerType.Keyboard, new[] { "Left Shift" }) },
            { "HackBack", (ControllerType.Keyboard, new[] { "Q" }) }, { "Inventory", (ControllerType.Keyboard, new[] { "I" }) },
            { "Item Menu", (ControllerType.Keyboard, new[] { "Tab" }) }, { "UICancel", (ControllerType.Keyboard, new[] { "Backspace" }) },
            { "UIMenu", (ControllerType.Keyboard, new[] { "Escape" }) }, { "UIZoomIn", (ControllerType.Keyboard, new[] { "Keypad Plus" }) },
            { "UIZoomOut", (ControllerType.Keyboard, new[] { "Keypad Minus" }) },
        };

        public static bool IsAction(string name) => DefaultMap.ContainsKey(name);
        public static void Press(string action) => player0.Set(action, 1);
        public static void Release(string action) => player0.Set(action, 0);
        public static void SetAxis(string action, float value) => player0.Set(action, value);
    }

    public class Player
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, int> downFrame = new Dictionary<string, int>();
        readonly Dictionary<string, int> upFrame = new Dictionary<string, int>();
        public int id { get; }
        public string name => "Player" + id;
        public ControllerHelper controllers { get; } = new ControllerHelper();
        internal Player(int id) { this.id = id; }

        internal void Set(string action, float v)
        {
            bool was = GetButton(action);
            values[action] = v;
            bool now = v != 0;
            if (now && !was) downFrame[action] = Time.frameCount + 1;
            if (!now && was) upFrame[action] = Time.frameCount + 1;
            if (ReInput.DefaultMap.TryGetValue(action, out var m)) controllers.last = new Controller { type = m.type, name = m.type.ToString() };
        }
        internal void Clear() { values.Clear(); downFrame.Clear(); upFrame.Clear(); }

        public bool GetButton(string action) => values.TryGetValue(action, out float v) && v != 0;
        public bool GetButtonDown(string action) => downFrame.TryGetValue(action, out int f) && f == Time.frameCount;
        public bool GetButtonUp(string action) => upFrame.TryGetValue(action, out int f) && f == Time.frameCount;
        public float GetAxis(string action) => values.TryGetValue(action, out float v) ? v : 0;
        /// <summary>
        /// Returns the same value as GetAxis in this stub; Rewired's GetAxisRaw gives the value
        /// before its input processing is applied.
        /// </summary>
        public float GetAxisRaw(string action) => GetAxis(action);

        public class ControllerHelper
        {
            internal Controller last = new Controller { type = ControllerType.Keyboard, name = "Keyboard" };
            public MapHelper maps { get; } = new MapHelper();
            public Controller GetLastActiveController() => last;
        }

        public class MapHelper
        {
            /// <summary>
            /// The skipDisabledMaps argument is ignored, and the elements come from the fixed
            /// DefaultMap, not from the player's loaded maps as in Rewired.
            /// </summary>
            public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType type, string actionName, bool skipDisabledMaps)
            {
                if (!ReInput.DefaultMap.TryGetValue(actionName, out var m) || m.type != type) yield break;
                foreach (string e in m.elements)
                    yield return new ActionElementMap { actionDescriptiveName = actionName, elementIdentifierName = e, controllerType = type };
            }
        }
    }
}

namespace Rewired.Data
{
    /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class DataNamespace { }
}

namespace Rewired.UI.ControlMapper
{
    public class LanguageData : ScriptableObject { }

    /// <summary>Stand-in for the control-remapping screen: opens, and closes on UICancel or Close.</summary>
    public class ControlMapper : MonoBehaviour
    {
        bool open;
        public LanguageData language;
        public bool isOpen => open;
        public event Action ScreenOpenedEvent;
        public event Action ScreenClosedEvent;

        public void Open()
        {
            if (open) return;
            open = true;
            Debug.Log("Control mapper open");
            ScreenOpenedEvent?.Invoke();
        }

        /// <summary>
        /// The save argument is ignored here; Rewired's ControlMapper saves the edited mappings
        /// when it is true.
        /// </summary>
        public void Close(bool save)
        {
            if (!open) return;
            open = false;
            Debug.Log("Control mapper closed");
            ScreenClosedEvent?.Invoke();
        }

        void Update()
        {
            if (open && ReInput.isReady && ReInput.players.GetPlayer(0).GetButtonDown("UICancel")) Close(true);
        }
    }
}
