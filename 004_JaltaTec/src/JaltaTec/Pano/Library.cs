/*
 * Abstract base for content collections: derived classes supply storage, counting, adding,
 * removing and enumeration, and call the protected Call* methods to raise three events, one when
 * an item is added, one before an item is removed and one, without the item, after removal.
 * Derived classes override these methods to raise their own events as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
    /// <summary>
    /// Enumerates items as ViewableContent whatever T is.
    /// </summary>
    public abstract class Library<T> : IEnumerable<ViewableContent> where T : ViewableContent
    {
        public abstract int Count { get; }

        public abstract void Add(T item);

        public abstract void Remove(T item);

        #region E_Events
        /// <summary>
        /// Protected fields behind the events so derived classes can invoke or combine them
        /// directly.
        /// </summary>
        protected Action<T> _e_onElementAdded;
        protected Action<T> _e_onElementRemoval;
        protected Action _e_onElementRemoved;

        public event Action<T> E_OnElementAdded
        {
            add => _e_onElementAdded += value;
            remove => _e_onElementAdded -= value;
        }

        public event Action<T> E_OnElementRemoval
        {
            add => _e_onElementRemoval += value;
            remove => _e_onElementRemoval -= value;
        }

        public event Action E_OnElementRemoved
        {
            add => _e_onElementRemoved += value;
            remove => _e_onElementRemoved -= value;
        }

        protected virtual void CallOnElementAddedEvents(T item)
        {
            _e_onElementAdded?.Invoke(item);
        }

        protected virtual void CallOnElementRemovalEvents(T item)
        {
            _e_onElementRemoval?.Invoke(item);
        }

        protected virtual void CallOnElementRemovedEvents()
        {
            _e_onElementRemoved?.Invoke();
        }
        #endregion

        public abstract void RemoveAll();

        public abstract IEnumerator<ViewableContent> GetEnumerator();

        /// <summary>
        /// The non-generic enumerator forwards to the abstract generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
