// Stand-in for Unity's UnityEngine.XR and UnityEngine.XR.Management (device: a flat desktop with no headset; see README).
// XR is off until the code turns it on; while it is on, the head nodes report identity rotation and zero position.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        private static float s_ViewportScale = 1f;

        public static bool enabled { get; set; }
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get => s_ViewportScale; set => s_ViewportScale = Mathf.Clamp01(value); }
        public static string loadedDeviceName { get; private set; } = "";

        // As in Unity, the device is switched at the start of the next frame.
        public static void LoadDeviceByName(string deviceName) =>
            PlayerLoop.s_Context.Post(_ => loadedDeviceName = deviceName == "None" ? "" : deviceName ?? "", null);
    }

    public enum XRNode { LeftEye = 0, RightEye = 1, CenterEye = 2, Head = 3 }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }

        public bool TryGetPosition(out Vector3 position)
        {
            position = Vector3.zero;
            return tracked;
        }

        public bool TryGetRotation(out Quaternion rotation)
        {
            rotation = Quaternion.identity;
            return tracked;
        }
    }

    public static class InputTracking
    {
        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            if (!XRSettings.enabled) return;
            foreach (XRNode node in new[] { XRNode.LeftEye, XRNode.RightEye, XRNode.CenterEye, XRNode.Head })
                nodeStates.Add(new XRNodeState { nodeType = node, tracked = true });
        }
    }
}

namespace UnityEngine.XR.Management
{
    // The loader that initializing picks; it drives no headset. Starting its subsystems turns XRSettings.enabled on.
    public class XRLoader : ScriptableObject
    {
    }

    public class XRManagerSettings : ScriptableObject
    {
        public bool isInitializationComplete { get; private set; }
        public XRLoader activeLoader { get; private set; }

        // Initializes over one frame, as the coroutine form does.
        public IEnumerator InitializeLoader()
        {
            yield return null;
            if (activeLoader == null) activeLoader = CreateInstance<XRLoader>();
            isInitializationComplete = true;
        }

        public void StartSubsystems() => XRSettings.enabled = activeLoader != null;
        public void StopSubsystems() => XRSettings.enabled = false;

        public void DeinitializeLoader()
        {
            StopSubsystems();
            activeLoader = null;
            isInitializationComplete = false;
        }
    }

    public class XRGeneralSettings : ScriptableObject
    {
        private static XRGeneralSettings s_Instance;

        public static XRGeneralSettings Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = CreateInstance<XRGeneralSettings>();
                    s_Instance.Manager = CreateInstance<XRManagerSettings>();
                }
                return s_Instance;
            }
        }

        public XRManagerSettings Manager { get; private set; }
    }
}
