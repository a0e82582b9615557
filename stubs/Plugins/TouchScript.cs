// Stand-in for the TouchScript plug-in's gestures; the plug-in is not on these machines.
// Each gesture is a component; the Player raises it from its typed commands.
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Pointers;

namespace TouchScript.Pointers
{
    public class Pointer
    {
        [Flags]
        public enum PointerButtonState
        {
            Nothing = 0,
            FirstButtonPressed = 1 << 0,
            SecondButtonPressed = 1 << 1,
            ThirdButtonPressed = 1 << 2,
        }

        public PointerButtonState Buttons;
    }
}

namespace TouchScript.Hit
{
    /// <summary>What a pointer hit; kept because the application names its namespace. The gestures here report screen positions only.</summary>
    public struct HitData
    {
    }
}

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public enum GestureState { Idle, Possible, Began, Changed, Ended, Cancelled, Failed, Recognized = Ended }

        public GestureState State { get; protected set; } = GestureState.Idle;
        public Vector2 ScreenPosition { get; protected set; }
        public Vector2 NormalizedScreenPosition => new Vector2(ScreenPosition.x / Screen.width, ScreenPosition.y / Screen.height);
        public IList<Pointer> ActivePointers { get; protected set; } = new List<Pointer>();

        public void Cancel() => State = GestureState.Cancelled;

        protected void Raise(EventHandler<EventArgs> handler) => handler?.Invoke(this, EventArgs.Empty);

        /// <summary>A press or a release at a screen point (the Player's tap).</summary>
        protected void Recognize(Vector2 position, EventHandler<EventArgs> handler)
        {
            ScreenPosition = position;
            State = GestureState.Recognized;
            Raise(handler);
        }
    }

    public class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;

        public void Press(Vector2 position) => Recognize(position, Pressed);
    }

    public class ReleaseGesture : Gesture
    {
        public event EventHandler<EventArgs> Released;

        public void Release(Vector2 position) => Recognize(position, Released);
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    public class ScreenTransformGesture : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted;
        public event EventHandler<EventArgs> Transformed;

        public Vector3 DeltaPosition { get; private set; }
        public float DeltaScale { get; private set; } = 1f;

        /// <summary>
        /// One move from a screen point: the start (state Began) and, unless a handler cancels it,
        /// one change by the given delta and scale.
        /// </summary>
        public void Move(Vector2 position, Vector2 delta, float scale, Pointer.PointerButtonState buttons)
        {
            ScreenPosition = position;
            ActivePointers = new List<Pointer> { new Pointer { Buttons = buttons } };
            DeltaPosition = Vector3.zero;
            DeltaScale = 1f;
            State = GestureState.Began;
            Raise(TransformStarted);
            if (State == GestureState.Cancelled) return;
            State = GestureState.Changed;
            DeltaPosition = delta;
            DeltaScale = scale;
            ScreenPosition = position + delta;
            Raise(Transformed);
            State = GestureState.Ended;
        }
    }
}
