// Stand-in for the Oculus Platform SDK (Oculus.Platform: Core, Users, Entitlements, Request, Message) (sign-in service; see README).
// Answers come on a later frame (or from Request.RunCallbacks there). No Oculus user is signed in and the application is
// not entitled unless a test sets EngineHost.OculusHost.
using System.Collections.Generic;
using Oculus.Platform.Models;
using UnityEngine;

namespace Oculus.Platform
{
    public static class Core
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(string appId = null) => IsInitialized = true;
    }

    public class Message
    {
        public delegate void Callback(Message message);

        protected readonly object m_Data;

        internal Message(object data, string error)
        {
            m_Data = data;
            ErrorText = error;
        }

        public bool IsError => ErrorText != null;
        internal string ErrorText { get; }

        public User GetUser() => m_Data as User;
        public OrgScopedID GetOrgScopedID() => m_Data as OrgScopedID;
    }

    public class Message<T> : Message
    {
        public new delegate void Callback(Message<T> message);

        internal Message(T data, string error) : base(data, error)
        {
        }

        public T Data => (T)m_Data;
    }

    public class Request
    {
        private static readonly List<(Request request, System.Action deliver)> s_Pending = new List<(Request, System.Action)>();
        private MainThreadContext m_Context;
        private int m_Frame;

        internal Request(Message answer)
        {
            Answer = answer;
        }

        internal Message Answer { get; }

        public Request OnComplete(Message.Callback callback)
        {
            Queue(() => callback?.Invoke(Answer));
            return this;
        }

        protected void Queue(System.Action deliver)
        {
            m_Context = PlayerLoop.s_Context;
            m_Frame = Time.frameCount;
            lock (s_Pending) s_Pending.Add((this, deliver));
            m_Context.Post(_ => RunCallbacks(), null);
        }

        // Delivers the answers of requests made before this frame (those of an earlier engine reset are dropped).
        public static void RunCallbacks(uint limit = 0)
        {
            var ready = new List<System.Action>();
            lock (s_Pending)
            {
                s_Pending.RemoveAll(p => p.request.m_Context != PlayerLoop.s_Context);
                foreach (var p in s_Pending.ToArray())
                {
                    if (p.request.m_Frame >= Time.frameCount || (limit > 0 && ready.Count >= limit)) continue;
                    s_Pending.Remove(p);
                    ready.Add(p.deliver);
                }
            }
            foreach (var deliver in ready) deliver();
        }
    }

    public class Request<T> : Request
    {
        internal Request(T data, string error) : base(new Message<T>(data, error))
        {
        }

        public Request<T> OnComplete(Message<T>.Callback callback)
        {
            Queue(() => callback?.Invoke((Message<T>)Answer));
            return this;
        }
    }

    public static class Users
    {
        private static ulong SignedIn => EngineHost.OculusHost.LoggedInUserId;

        public static Request<User> GetLoggedInUser() =>
            SignedIn != 0 ? new Request<User>(new User { ID = SignedIn }, null) : new Request<User>(null, "No Oculus user is signed in.");

        public static Request<User> GetUser(ulong userID) =>
            userID != 0 ? new Request<User>(new User { ID = userID }, null) : new Request<User>(null, "Unknown user.");

        // The stand-in's organization scope maps the signed-in user's id to itself.
        public static Request<OrgScopedID> GetOrgScopedID(ulong userID) =>
            userID != 0 && userID == SignedIn ? new Request<OrgScopedID>(new OrgScopedID { ID = userID }, null)
                : new Request<OrgScopedID>(null, "No org-scoped id for this user.");
    }

    public static class Entitlements
    {
        public static Request IsUserEntitledToApplication() =>
            new Request(new Message(null, EngineHost.OculusHost.Entitled ? null : "The user is not entitled to this application."));
    }
}

namespace Oculus.Platform.Models
{
    public class User
    {
        public ulong ID { get; internal set; }
    }

    public class OrgScopedID
    {
        public ulong ID { get; internal set; }
    }
}

namespace EngineHost
{
    // Host side of the Oculus Platform stand-in (not an Oculus API), for tests: what the platform would answer.
    public static class OculusHost
    {
        // Entitlements.IsUserEntitledToApplication answers with an error (not entitled) unless this is true.
        public static bool Entitled { get; set; }

        // The signed-in Oculus user; 0 = nobody (GetLoggedInUser answers with an error).
        public static ulong LoggedInUserId { get; set; }
    }
}
