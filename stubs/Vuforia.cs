// Stand-in for the Vuforia AR SDK, not Vuforia itself: only the members the scripts in src/ call. The
// camera device and the tracker are plain models fed by the host; each focus mode set prints a line.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_TRIGGERAUTO,
            FOCUS_MODE_CONTINUOUSAUTO,
        }

        public static CameraDevice Instance = new CameraDevice();

        /// <summary>The modes this device supports: all three unless a test takes some away.</summary>
        public readonly HashSet<FocusMode> supportedModes = new HashSet<FocusMode>(Enum.GetValues<FocusMode>());

        public bool SetFocusMode(FocusMode mode)
        {
            if (!supportedModes.Contains(mode))
            {
                return false;
            }
            Console.WriteLine("CameraDevice: focus " + mode);
            return true;
        }
    }

    public class VuforiaBehaviour : MonoBehaviour
    {
        public event Action StartEvent;

        void Start() => StartEvent?.Invoke();
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NO_POSE,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED,
        }

        readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        Status status;

        public string TrackableName => name;

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler) => handlers.Add(handler);
        public void UnregisterTrackableEventHandler(ITrackableEventHandler handler) => handlers.Remove(handler);

        /// <summary>The tracker's report: a changed status goes to every handler with the previous one.</summary>
        public void Report(Status newStatus)
        {
            var previousStatus = status;
            if (newStatus != previousStatus)
            {
                status = newStatus;
                foreach (var handler in handlers.ToArray())
                    handler.OnTrackableStateChanged(previousStatus, newStatus);
            }
        }
    }
}
