// Stand-in for SteamVR (Valve.VR, Valve.VR.InteractionSystem): the VR device. The player's rig and
// its hands are plain objects; the host sets the controllers' buttons, touch and axes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public enum EVRButtonId { k_EButton_ApplicationMenu = 1, k_EButton_Axis0 = 32, k_EButton_Axis1 = 33 }

    public class SteamVR_Controller
    {
        public class Device
        {
            /// <summary>
            /// Only stored here; SteamVR reads the controller at this index each frame, while this
            /// stub's state comes from SetPress, SetTouch and SetAxis.
            /// </summary>
            public uint index;
            // What the host has set, this frame's state and the last frame's
            HashSet<EVRButtonId> pressed = new HashSet<EVRButtonId>(), touched = new HashSet<EVRButtonId>();
            HashSet<EVRButtonId> press = new HashSet<EVRButtonId>(), lastPress = new HashSet<EVRButtonId>();
            HashSet<EVRButtonId> touch = new HashSet<EVRButtonId>(), lastTouch = new HashSet<EVRButtonId>();
            Dictionary<EVRButtonId, Vector2> axes = new Dictionary<EVRButtonId, Vector2>();

            public Device(uint index)
            {
                this.index = index;
                Host.frameStarted += () =>
                {
                    lastPress = press;
                    press = new HashSet<EVRButtonId>(pressed);
                    lastTouch = touch;
                    touch = new HashSet<EVRButtonId>(touched);
                };
            }

            public void SetPress(EVRButtonId button, bool down) => Set(pressed, button, down);
            public void SetTouch(EVRButtonId button, bool down) => Set(touched, button, down);
            /// <summary>
            /// An axis value counts at once and stays until set again, unlike presses and touches,
            /// which this stub copies only when a frame starts; SteamVR reads axes, presses and
            /// touches all from the same per-frame controller state.
            /// </summary>
            public void SetAxis(EVRButtonId button, Vector2 value) => axes[button] = value;

            static void Set(HashSet<EVRButtonId> set, EVRButtonId button, bool down)
            {
                if (down)
                    set.Add(button);
                else
                    set.Remove(button);
            }

            public Vector2 GetAxis(EVRButtonId button) => axes.TryGetValue(button, out var value) ? value : Vector2.zero;
            public bool GetPress(EVRButtonId button) => press.Contains(button);
            public bool GetPressDown(EVRButtonId button) => press.Contains(button) && !lastPress.Contains(button);
            public bool GetPressUp(EVRButtonId button) => !press.Contains(button) && lastPress.Contains(button);
            public bool GetTouch(EVRButtonId button) => touch.Contains(button);
            public bool GetTouchDown(EVRButtonId button) => touch.Contains(button) && !lastTouch.Contains(button);
            public bool GetTouchUp(EVRButtonId button) => !touch.Contains(button) && lastTouch.Contains(button);
        }
    }
}

namespace Valve.VR.InteractionSystem
{
    public class Player : MonoBehaviour
    {
        static Player player;
        public static Player instance => player ? player : player = FindObjectOfType<Player>();

        public Transform hmdTransform;
        public Transform trackingOriginTransform;
        public Hand leftHand, rightHand;
    }

    public class Hand : MonoBehaviour
    {
        public SteamVR_Controller.Device controller;
    }

    // Estimates a body's velocity from its own transform's motion over the frames in between
    public class VelocityEstimator : MonoBehaviour
    {
        const int averageFrames = 5;
        bool estimating;
        Vector3 lastPosition;
        Quaternion lastRotation;
        List<Vector3> velocities = new List<Vector3>(), angularVelocities = new List<Vector3>();

        public void BeginEstimatingVelocity()
        {
            estimating = true;
            velocities.Clear();
            angularVelocities.Clear();
            lastPosition = transform.position;
            lastRotation = transform.rotation;
        }

        public void FinishEstimatingVelocity() => estimating = false;

        void Update()
        {
            if (!estimating)
                return;
            velocities.Add((transform.position - lastPosition) / Time.deltaTime);
            (Quaternion.Inverse(lastRotation) * transform.rotation).ToAngleAxis(out float angle, out Vector3 axis);
            if (angle > 180f)
                angle -= 360f;
            angularVelocities.Add(lastRotation * axis * (angle * Mathf.Deg2Rad / Time.deltaTime));
            if (velocities.Count > averageFrames)
            {
                velocities.RemoveAt(0);
                angularVelocities.RemoveAt(0);
            }
            lastPosition = transform.position;
            lastRotation = transform.rotation;
        }

        public Vector3 GetVelocityEstimate() => Average(velocities);
        public Vector3 GetAngularVelocityEstimate() => Average(angularVelocities);

        static Vector3 Average(List<Vector3> samples) => samples.Count == 0 ? Vector3.zero : samples.Aggregate(Vector3.zero, (a, b) => a + b) / samples.Count;
    }
}
