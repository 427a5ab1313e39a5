// Stand-in for SteamVR's input system (Valve.VR: actions, action sets, SteamVR_Input, SteamVR_TrackedObject) (device; see README).
// Actions and sets are created and registered by path as SteamVR_Actions.PreInitialize asks; no controller feeds them.
// A copy (GetCopy) shares its original's data, so what registration sets on one is seen through all.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public interface ISteamVR_Action_In
    {
    }

    public interface ISteamVR_Action_Out
    {
    }

    public abstract class SteamVR_Action
    {
        private sealed class Data
        {
            public string path;
            public SteamVR_ActionSet set;
        }

        private Data m_Data;

        public string fullPath => m_Data.path;
        public SteamVR_ActionSet actionSet { get => m_Data.set; internal set => m_Data.set = value; }

        public static T Create<T>(string fullPath) where T : SteamVR_Action, new() => new T { m_Data = new Data { path = fullPath } };

        public T GetCopy<T>() where T : SteamVR_Action => (T)MemberwiseClone();
    }

    /// <summary>
    /// These carry only a path and a set. The SteamVR action classes also give input state, such as
    /// GetState, which nothing here provides.
    /// </summary>
    public class SteamVR_Action_Boolean : SteamVR_Action, ISteamVR_Action_In { }
    public class SteamVR_Action_Single : SteamVR_Action, ISteamVR_Action_In { }
    public class SteamVR_Action_Vector2 : SteamVR_Action, ISteamVR_Action_In { }
    public class SteamVR_Action_Vector3 : SteamVR_Action, ISteamVR_Action_In { }
    public class SteamVR_Action_Pose : SteamVR_Action, ISteamVR_Action_In { }
    public class SteamVR_Action_Skeleton : SteamVR_Action, ISteamVR_Action_In { }
    public class SteamVR_Action_Vibration : SteamVR_Action, ISteamVR_Action_Out { }

    public class SteamVR_ActionSet
    {
        private sealed class Data
        {
            public string path;
            public SteamVR_Action[] actions = new SteamVR_Action[0];
        }

        private Data m_Data;

        public string fullPath => m_Data.path;
        public SteamVR_Action[] allActions { get => m_Data.actions; internal set => m_Data.actions = value; }

        public static T Create<T>(string fullPath) where T : SteamVR_ActionSet, new() => new T { m_Data = new Data { path = fullPath } };

        public T GetCopy<T>() where T : SteamVR_ActionSet => (T)MemberwiseClone();
    }

    public static class SteamVR_Input
    {
        public static SteamVR_Action[] actions;
        public static ISteamVR_Action_In[] actionsIn;
        public static ISteamVR_Action_Out[] actionsOut;
        public static SteamVR_Action_Vibration[] actionsVibration;
        public static SteamVR_Action_Pose[] actionsPose;
        public static SteamVR_Action_Boolean[] actionsBoolean;
        public static SteamVR_Action_Single[] actionsSingle;
        public static SteamVR_Action_Vector2[] actionsVector2;
        public static SteamVR_Action_Vector3[] actionsVector3;
        public static SteamVR_Action_Skeleton[] actionsSkeleton;
        public static ISteamVR_Action_In[] actionsNonPoseNonSkeletonIn;
        public static SteamVR_ActionSet[] actionSets;

        private static readonly Dictionary<string, SteamVR_ActionSet> s_SetsByPath = new Dictionary<string, SteamVR_ActionSet>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, SteamVR_Action> s_ActionsByPath = new Dictionary<string, SteamVR_Action>(StringComparer.OrdinalIgnoreCase);

        public static void PreinitializeActionSetDictionaries()
        {
            s_SetsByPath.Clear();
            foreach (var set in actionSets ?? new SteamVR_ActionSet[0]) s_SetsByPath[set.fullPath] = set;
        }

        // An action "/actions/<set>/in|out/<name>" belongs to the set "/actions/<set>".
        public static void PreinitializeActionDictionaries()
        {
            s_ActionsByPath.Clear();
            foreach (var action in actions ?? new SteamVR_Action[0])
            {
                s_ActionsByPath[action.fullPath] = action;
                string[] parts = action.fullPath.Split('/');
                if (parts.Length < 3 || !s_SetsByPath.TryGetValue("/" + parts[1] + "/" + parts[2], out var set))
                    throw new ArgumentException("Action " + action.fullPath + " names no registered action set.");
                action.actionSet = set;
            }
        }

        public static void PreinitializeFinishActionSets()
        {
            foreach (var set in s_SetsByPath.Values)
                set.allActions = s_ActionsByPath.Values.Where(a => a.actionSet.fullPath == set.fullPath).ToArray();
        }
    }

    // A tracked device's transform; no device is tracked here.
    public class SteamVR_TrackedObject : MonoBehaviour
    {
    }
}
