// Stand-in for Unity's Input System (UnityEngine.InputSystem.InputAction): bindings by control
// path, read from the presses that the host delivers for a frame. An enabled action raises
// performed at the start of that frame, as PlayerInput calls its handlers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        readonly List<string> bindings = new List<string>();

        public string name { get; }
        public bool enabled => enabledActions.Contains(this);
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null) bindings.Add(binding);
        }

        public void AddBinding(string path) => bindings.Add(path);
        public void Enable() { if (!enabled) enabledActions.Add(this); }
        public void Disable() => enabledActions.Remove(this);

        /// <summary>"&lt;Keyboard&gt;/anyKey" matches any key.</summary>
        public bool WasPressedThisFrame() => enabled && Engine.pressed.Any(control =>
            bindings.Any(b => b == control || b == "<Keyboard>/anyKey" && control.StartsWith("<Keyboard>/")));

        internal void Fire()
        {
            if (WasPressedThisFrame()) performed?.Invoke(new CallbackContext(true));
        }

        public struct CallbackContext
        {
            public bool performed { get; }
            internal CallbackContext(bool performed) => this.performed = performed;
        }
    }
}
