// Stand-in for the IBM Cloud SDK core's IBM.Cloud.SDK.Utilities (Runnable, UnityObjectUtil) (see README): Runnable runs
// coroutines on a hidden object that survives scene loads, keyed by id.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IBM.Cloud.SDK.Utilities
{
    public class Runnable : MonoBehaviour
    {
        private static Runnable s_Instance;
        private static int s_NextId;
        private readonly Dictionary<int, Coroutine> m_Routines = new Dictionary<int, Coroutine>();

        private static Runnable Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("_Runnable");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<Runnable>();
                }
                return s_Instance;
            }
        }

        // The routine runs up to its first yield inside this call, before the id is returned.
        public static int Run(IEnumerator routine)
        {
            Runnable runner = Instance;
            int id = ++s_NextId;
            runner.m_Routines[id] = null;
            Coroutine c = runner.StartCoroutine(runner.Track(id, routine));
            if (runner.m_Routines.ContainsKey(id)) runner.m_Routines[id] = c;
            return id;
        }

        public static void Stop(int id)
        {
            if (s_Instance == null || !s_Instance.m_Routines.TryGetValue(id, out Coroutine c)) return;
            s_Instance.m_Routines.Remove(id);
            if (c != null) s_Instance.StopCoroutine(c);
        }

        private IEnumerator Track(int id, IEnumerator routine)
        {
            while (m_Routines.ContainsKey(id) && routine.MoveNext()) yield return routine.Current;
            m_Routines.Remove(id);
        }
    }

    public static class UnityObjectUtil
    {
        // The SDK's queue destroys objects handed to it; nothing is handed to it here, so starting it only readies the runner.
        public static void StartDestroyQueue()
        {
        }
    }
}
