// Stand-in for the Input System package (com.unity.inputsystem): input actions, gamepads and the read-only array type. No device is attached here, so no action ever fires and every value reads as zero.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A named action. It can be enabled and disabled and its callbacks subscribed to; with no
    /// device bound it is never pressed and its value is always the default.
    /// </summary>
    public class InputAction
    {
        public InputAction(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // With no device bound, enabling changes nothing.
        public void Enable() { }
        public void Disable() { }

        public TValue ReadValue<TValue>() where TValue : struct => default;
        public bool IsPressed() => false;

        public override string ToString() => name ?? "<Unnamed>";

        /// <summary>What a callback of an action is told.</summary>
        public struct CallbackContext
        {
        }
    }

    /// <summary>Base of the input devices.</summary>
    public class InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
        /// <summary>The attached gamepads: none here.</summary>
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(Array.Empty<Gamepad>());
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>A PlayStation controller.</summary>
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of an array.</summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count => m_Array == null ? 0 : m_Array.Length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return m_Array[index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return m_Array[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
