// Stand-in for Unity's Input System package (UnityEngine.InputSystem, .Controls, .DualShock,
// .XInput): input actions whose phase the start program sets (no devices drive them here), the
// callback context it passes to action handlers, and the devices. No device is attached unless the
// start program adds one with InputSystem.AddDevice, which makes it current and reports it to
// InputSystem.onDeviceChange.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public enum InputDeviceChange { Added, Disconnected }

    public class InputAction
    {
        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;

        public void Enable()
        {
            if (phase == InputActionPhase.Disabled)
                phase = InputActionPhase.Waiting;
        }

        // Stand-in only: the start program presses (Started) and releases (Waiting) the action.
        public void SetPhase(InputActionPhase newPhase) => phase = newPhase;

        public struct CallbackContext
        {
            private readonly object _value;

            // Stand-in only: the start program builds the context it hands to an action handler.
            public CallbackContext(InputActionPhase phase, object value)
            {
                this.phase = phase;
                _value = value;
            }

            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue value ? value : default;
        }
    }

    public class InputDevice
    {
        public int deviceId { get; internal set; }

        public virtual void MakeCurrent() { }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }
        public override void MakeCurrent() => current = this;
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; private set; }
        public override void MakeCurrent() => current = this;
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }
        public KeyControl escapeKey { get; } = new KeyControl();
        public override void MakeCurrent() => current = this;
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; private set; }
        public TouchControl primaryTouch { get; } = new TouchControl();
        public override void MakeCurrent() => current = this;
    }

    public static class InputSystem
    {
        private static int _nextDeviceId = 1;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice { deviceId = _nextDeviceId++ };
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // No key or touch events reach these here: nothing is ever pressed or touching.
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class KeyControl : ButtonControl { }

    public class TouchControl
    {
        public bool isInProgress { get; internal set; }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}
