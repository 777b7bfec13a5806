// Stand-in for the engine's input package: not the package's code. The host's part sets the
// keyboard's keys and the mouse's position and buttons; actions read them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; internal set; }
    }

    public abstract class InputProcessor { }

    public abstract class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
    }

    public static class InputSystem
    {
        private static readonly Dictionary<string, Type> processors = new Dictionary<string, Type>();

        // Registered under the type's name less a "Processor" ending, as the package does.
        public static void RegisterProcessor<T>(string name = null) where T : InputProcessor =>
            processors[name ?? (typeof(T).Name.EndsWith("Processor") ? typeof(T).Name[..^"Processor".Length] : typeof(T).Name)] = typeof(T);

        public static Type TryGetProcessor(string name) => processors.TryGetValue(name, out Type type) ? type : null;
    }

    public enum Key { None, Space, Enter, Escape, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public class Keyboard : InputControl
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; internal set; } = new Keyboard();
        public KeyControl this[Key key] => keys.TryGetValue(key, out KeyControl control) ? control : keys[key] = new KeyControl { name = key.ToString().ToLowerInvariant() };
    }

    public class Mouse : InputControl
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
    }

    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        private readonly List<(string part, Key key)> bindings = new List<(string, Key)>();
        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
            this.type = type;
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        // A 2D-vector composite of four keys, normalized like the package's digital mode; zero while disabled.
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = Vector2.zero;
            if (enabled)
                foreach (var (part, key) in bindings.Where(b => Keyboard.current[b.key].isPressed))
                    value += part switch { "Up" => Vector2.up, "Down" => Vector2.down, "Left" => Vector2.left, _ => Vector2.right };
            return (TValue)(object)(value.sqrMagnitude > 1f ? value.normalized : value);
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;
            internal CompositeSyntax(InputAction action) => this.action = action;

            public CompositeSyntax With(string name, string binding)
            {
                action.bindings.Add((name, Enum.Parse<Key>(binding.Substring(binding.LastIndexOf('/') + 1), true)));
                return this;
            }
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();
        public string name { get; }
        public InputActionMap(string name = null) => this.name = name;

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value)
        {
            var action = new InputAction(name, type);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private bool pressed;
        private int pressedFrame = -1;

        /// <summary>Set by the host's part; a press counts for the frame in which it is set.</summary>
        public bool isPressed
        {
            get => pressed;
            set
            {
                if (value && !pressed) pressedFrame = Time.frameCount;
                pressed = value;
            }
        }

        public bool wasPressedThisFrame => pressed && pressedFrame == Time.frameCount;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }
}
