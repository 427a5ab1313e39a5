/*
 * Routes each content item to one of four sub-libraries chosen by its ViewableType while also
 * keeping every item in one flat list. Add and Remove update both, raising this library's events
 * around the sub-library calls; the int indexer and Count read the flat list, while enumeration
 * merges the sub-libraries and sorts by ViewOrder, so the two orders can differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JaltaTec.Pano
{
    /// <summary>
    /// Container of all media libraries
    /// </summary>
    public class MainLibrary : JaltaTec.Pano.Library<ViewableContent>
    {
        private Dictionary<ViewableType, Library<ViewableContent>> libraries = new Dictionary<ViewableType, Library<ViewableContent>>();
        private List<ViewableContent> content = new List<ViewableContent>();

        public MainLibrary()
        {
            libraries.Add(ViewableType.Gallery, new GalleryLibrary());
            libraries.Add(ViewableType.Pano, new PanoLibrary());
            libraries.Add(ViewableType.VideoPano, new VideoPanoLibrary());
            libraries.Add(ViewableType.Project, new ProjectLibrary());
        }

        public Library<ViewableContent> this[ViewableType viewableType]
        {
            get => libraries[viewableType];
        }

        public ViewableContent this[int index]
        {
            get => content[index];
        }

        public override int Count => content.Count;

        public override void Add(ViewableContent item)
        {
            // A ViewableType with no registered sub-library throws KeyNotFoundException before the
            // flat list changes.
            libraries[item.ViewableType].Add(item);
            content.Add(item);

            CallOnElementAddedEvents(item);
        }

        public override void Remove(ViewableContent item)
        {
            if (item == null)
            {
                return;
            }

            CallOnElementRemovalEvents(item);

            // The sub-library raises its own events here, after this library's removal event and
            // before its removed event.
            libraries[item.ViewableType].Remove(item);
            content.Remove(item);

            CallOnElementRemovedEvents();
        }

        public override void RemoveAll()
        {
            // Runs backwards so removing index i leaves the unvisited lower indices in place.
            for (int i = content.Count - 1; i >= 0; i--)
            {
                // Null entries skip the checks and reach Remove, which ignores them, so they stay.
                // Unlike ContentLibrary.RemoveAll, predefined items are removed here.
                if (content[i] != null)
                {
                    if (content[i].Attribute == ContentAttribute.Hidden)
                    {
                        continue;
                    }

                    // dont remove RNG galleries
                    if (content[i].Source == ViewableSource.RandomGenerator)
                    {
                        continue;
                    }
                }
                
                Remove(content[i]);                
            }
        }

        #region Content Access
        public ViewableContent GetElement(string id)
        {
            return content.Find(q => q.Id == id);
        }
        #endregion

        public override IEnumerator<ViewableContent> GetEnumerator()
        {
            return libraries.Values.SelectMany(x => x).OrderBy(x => x.ViewOrder).GetEnumerator();
        }
    }
}
