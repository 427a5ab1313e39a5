/*
 * Runs queued Action steps one per MoveNext call and invokes a done callback once completion is
 * signalled. The callback fires at most once, because it is cleared after each call. It runs
 * either from the isDone setter, before any MoveNext call, or from MoveNext afterwards. Assigning
 * a callback after completion runs it at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrefen
{
    class UnityCoroutine : IEnumerator
    {
        bool _isDone;
    
        public bool isDone {
            get
            {
                return _isDone;
            }
            protected set {
                _isDone = value;
                // After MoveNext has run once, the setter leaves the callback to MoveNext, so it
                // fires at the end of that step.
                if(_isDone && !isCoroutine && done != null)                 {
                    done(this);
                    done = null;
                }
            }
        }
    
        System.Action<UnityCoroutine> _done;
        public System.Action<UnityCoroutine> done {
            get {
                return _done;
            }
            set {
                _done = value;
                // A callback assigned after completion runs immediately instead of waiting for
                // another MoveNext.
                if(isDone && _done != null)
                {
                    _done(this);
                    _done = null;
                }
            }
        }
    
        protected UnityCoroutine() : this(null)
        {
    
        }
    
        protected Queue<Action> routines = new Queue<Action>();
        public UnityCoroutine(Action<UnityCoroutine> doneCallback)
        {
            done = doneCallback;
        }
    
        public void DoSync()
        {
            // MoveNext returns false only once isDone is true, so this loop ends only after a
            // routine or subclass sets isDone.
            do{}while (MoveNext());
        }
    
        bool isCoroutine = false;
        public bool MoveNext () {
            isCoroutine = true;
            if(!isDone && routines.Count > 0)
            {
                routines.Dequeue()();
            }
            if(isDone && done != null)
            {
                done(this);
                done = null;
            }
            return !isDone;
        }
    
        public void Reset ()
        {
            routines.Clear();
        }
    
        public object Current {
            // Reports how many routines remain queued, not a yielded value.
            get { return routines.Count; }
        }
    }
}
