// Stand-in for Meta's Avatars SDK (Oculus.Avatar2: OvrAvatarEntity, OvrAvatarManager, lip sync) (avatar service; see README).
// No avatar CDN or renderer: LoadUser "loads" an empty avatar on the next frame, whose skeleton joints are plain child
// transforms made when asked for. The stream data is that skeleton's pose, so applying it on another entity reproduces it.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using static Oculus.Avatar2.CAPI;

namespace Oculus.Avatar2
{
    public static class CAPI
    {
        // Joint indices of the avatar skeleton; callers cast numbers to it.
        public enum ovrAvatar2JointType
        {
        }

        public enum ovrAvatar2LipSyncMode
        {
        }

        public struct ovrAvatar2LipSyncProviderConfig
        {
            public ovrAvatar2LipSyncMode mode;
            public uint audioBufferSize;
            public uint audioSampleRate;
        }
    }

    public class OvrAvatarEntity : MonoBehaviour
    {
        public enum StreamLOD { Full = 0, Low = 3 }

        private const int StreamVersion = 1;
        private const string JointPrefix = "Joint ";

        protected ulong _userId;
        private bool m_SkeletonLoaded;

        public UnityEvent<OvrAvatarEntity> OnSkeletonLoadedEvent = new UnityEvent<OvrAvatarEntity>();
        public UnityEvent<OvrAvatarEntity> OnUserAvatarLoadedEvent = new UnityEvent<OvrAvatarEntity>();

        public bool Hidden { get; set; }

        // The context would move the avatar's mouth; there is no mouth to move.
        public void SetLipSync(OvrAvatarLipSyncContext context)
        {
        }

        // The skeleton, then the user's avatar, report loaded on the next frame.
        protected void LoadUser()
        {
            PlayerLoop.s_Context.Post(_ =>
            {
                if (this == null) return;
                m_SkeletonLoaded = true;
                OnSkeletonLoadedEvent.Invoke(this);
                OnUserAvatarLoadedEvent.Invoke(this);
            }, null);
        }

        public Transform GetSkeletonTransform(ovrAvatar2JointType joint) => m_SkeletonLoaded ? Joint((int)joint) : null;

        // Version, LOD, then each joint's index, local position and local rotation; null until the skeleton has loaded.
        public byte[] RecordStreamData(StreamLOD lod)
        {
            if (!m_SkeletonLoaded) return null;
            var joints = new List<(int index, Transform t)>();
            foreach (Transform child in transform)
                if (child.name.StartsWith(JointPrefix) && int.TryParse(child.name.Substring(JointPrefix.Length), out int index))
                    joints.Add((index, child));
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(StreamVersion);
                w.Write((byte)lod);
                w.Write(joints.Count);
                foreach (var (index, t) in joints)
                {
                    Vector3 p = t.localPosition;
                    Quaternion r = t.localRotation;
                    w.Write(index);
                    foreach (float f in new[] { p.x, p.y, p.z, r.x, r.y, r.z, r.w }) w.Write(f);
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        public void ApplyStreamData(byte[] data)
        {
            if (!m_SkeletonLoaded || data == null) return;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                if (r.ReadInt32() != StreamVersion) throw new ArgumentException("Not avatar stream data.");
                r.ReadByte();
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    Transform t = Joint(r.ReadInt32());
                    t.localPosition = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    t.localRotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                }
            }
        }

        private Transform Joint(int index)
        {
            Transform t = transform.Find(JointPrefix + index);
            if (t != null) return t;
            t = new GameObject(JointPrefix + index).transform;
            t.SetParent(transform, false);
            return t;
        }
    }

    // Initialized once awake: there is no native avatar runtime to start.
    public class OvrAvatarManager : MonoBehaviour
    {
        public static bool initialized { get; private set; }

        private void Awake() => initialized = true;
        private void OnDestroy() => initialized = false;
    }

    public class OvrAvatarLipSyncContext : MonoBehaviour
    {
    }

    public abstract class OvrAvatarLipSyncContextBase
    {
    }

    public abstract class OvrAvatarLipSyncBehavior : MonoBehaviour
    {
        public abstract OvrAvatarLipSyncContextBase LipSyncContext { get; }
    }

    // No viseme model: the audio fed in is taken and dropped.
    public class OvrAvatarVisemeContext : OvrAvatarLipSyncContextBase, IDisposable
    {
        public OvrAvatarVisemeContext(ovrAvatar2LipSyncProviderConfig config)
        {
        }

        public void SetSmoothing(int smoothing)
        {
        }

        public void FeedAudio(float[] data, int channels)
        {
        }

        public void Dispose()
        {
        }
    }
}
