/*
 * Keeps a typed list of content items of one kind behind the untyped Library<ViewableContent>
 * interface. Untyped Add and Remove calls cast to T and forward to the typed overloads, which
 * change the list and raise two sets of events: the base class's ViewableContent-typed ones and
 * this class's T-typed ones of the same names. Removal notifications fire before the list changes
 * and the removed notification after it, so handlers of the first can still find the item in the
 * library.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
    public class ContentLibrary<T> : Library<ViewableContent>, IEnumerable<T> where T : ViewableContent
    {
        #region Generic Events
        /// <summary>
        /// Storage for the T-typed events below, which hide the base events of the same names; a
        /// subscriber reaches these only through a ContentLibrary&lt;T&gt; reference, while both
        /// sets are raised.
        /// </summary>
        protected Action<T> _e_gen_onElementAdded;
        protected Action<T> _e_gen_onElementRemoval;
        protected Action _e_gen_onElementRemoved;
        public event Action<T> E_OnElementAdded { add => _e_gen_onElementAdded += value; remove => _e_gen_onElementAdded -= value; }
        public event Action<T> E_OnElementRemoval { add => _e_gen_onElementRemoval += value; remove => _e_gen_onElementRemoval -= value; }
        public event Action E_OnElementRemoved { add => _e_gen_onElementRemoved += value; remove => _e_gen_onElementRemoved -= value; }

        #endregion

        protected List<T> content = new List<T>();

        public virtual void Add(T item)
        {
            content.Add(item);
            CallOnElementAddedEvents(item);
        }

        #region Override Methods

        /// <summary>
        /// The as cast hands null to the typed overload for any item that is not a T.
        /// </summary>
        public override void Add(ViewableContent item) => Add(item as T);
        protected void CallOnElementAddedEvents(T item)
        {
            // Base-typed subscribers are notified before T-typed ones.
            base.CallOnElementAddedEvents(item);
            _e_gen_onElementAdded?.Invoke(item);
        }

        public virtual bool Remove(T item)
        {
            CallOnElementRemovalEvents(item);

            bool success = content.Remove(item);

            // Removed events fire even when success is false.
            CallOnElementRemovedEvents();

            return success;
        }

        public override void Remove(ViewableContent item) => Remove(item as T);

        public override void RemoveAll()
        {
            // Iterates a snapshot because Remove shrinks content during the loop.
            T[] allContent = content.ToArray();

            for (int i = 0; i < allContent.Length; i++)
            {
                // Hidden and predefined items survive a RemoveAll.
                if (allContent[i].Attribute == ContentAttribute.Hidden ||
                    allContent[i].IsPredefined)
                {
                    continue;
                }

                Remove(allContent[i]);
            }
        }

        protected void CallOnElementRemovalEvents(T item)
        {
            base.CallOnElementRemovalEvents(item);
            _e_gen_onElementRemoval?.Invoke(item);
        }

        protected override void CallOnElementRemovedEvents()
        {
            base.CallOnElementRemovedEvents();
            _e_gen_onElementRemoved?.Invoke();
        }

        public T this[int index]
        {
            get
            {
                return content[index];
            }

            // The setter does nothing, so content changes only through Add and Remove.
            set { }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // A live list enumerator: changing content while enumerating throws
            // InvalidOperationException.
            return content.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return content.GetEnumerator();
        }

        public override IEnumerator<ViewableContent> GetEnumerator()
        {
            // ConvertAll copies into a new list, so this enumeration is unaffected by Add or
            // Remove during the loop.
            return content.ConvertAll<ViewableContent>(x => x).GetEnumerator();
        }

        public override int Count => content.Count;

        #endregion

        public virtual T Get(string id)
        {
            // A null or empty id returns default without searching; otherwise Find gives the first
            // item with an equal Id, or default when none matches.
            if (id.IsNullOrEmpty())
            {
                return default;
            }

            return content.Find(c => c.Id == id);
        }
    }
}
