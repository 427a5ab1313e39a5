/*
 * Generic singleton base for asynchronous session operations. It exposes success, failure and
 * in-progress events over protected delegate fields, so the derived type raises them and other
 * code only subscribes. InProgress marks an operation that is waiting for Photon's reply.
 */
using System;

namespace Networking
{
    /// <summary>
    /// T is the derived class itself, so MonoSingleton&lt;T&gt; gives each action type its own
    /// instance.
    /// </summary>
    public class SessionAction<T> : MonoSingleton<T> where T : SessionAction<T>
    {
        // Events -------------------------------------------------------------------------------
        protected Action e_succeeded;
        public event Action E_Succeeded
        {
            add => e_succeeded += value;
            remove => e_succeeded -= value;
        }

        protected Action e_failed;
        public event Action E_Failed
        {
            add => e_failed += value;
            remove => e_failed -= value;
        }

        protected Action e_inProgress;
        public event Action E_InProgress
        {
            add => e_inProgress += value;
            remove => e_inProgress -= value;
        }

        // Accessors ----------------------------------------------------------------------------
        public bool InProgress { get; protected set; }
    }
}
