/*
 * Collects every component of type T below a parent transform; the search runs in the constructor,
 * and callers then read the results. The walk is depth-first, so each child is checked before its
 * own children, and the parent itself is not checked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec.Utilities
{
    public class RecursiveComponentFinder <T> where T : Component
    {
        //INSTANCE VARIABLES
        bool getTransforms;

        T searchedComponent;

        List<T> allComponents = new List<T>();
        /// <summary>
        /// Filled only when getTransforms is set, in step with allComponents, so the transform at
        /// index i holds the component at index i.
        /// </summary>
        List<Transform> allTransforms = new List<Transform>();

        Transform currentChild;


        //METHODS
        //constructor
        public RecursiveComponentFinder(Transform parent, bool getTransforms = false)
        {
            this.getTransforms = getTransforms;
            TraverseChildrenFindingComponents(parent);
        }

        //returns the found components
        public List<T>GetResults()
        {
            // Returns the finder's own list rather than a copy.
            return allComponents;
        }

        //returns the transforms
        public List<Transform> GetTransforms()
        {
            if (getTransforms)
                return allTransforms;
            else
                return null;
        }

        //heart & soul - recursive searching for specified components
        void TraverseChildrenFindingComponents(Transform child)
        {
            for (int i = 0; i < child.childCount; i++)
            {
                currentChild = child.GetChild(i);

                CheckForComponent(currentChild);

                TraverseChildrenFindingComponents(currentChild);
            }
        }

        //look for specified component attached
        void CheckForComponent(Transform tForm)
        {
            // GetComponent returns one T per transform, so a transform with several T components
            // contributes only one.
            searchedComponent = tForm.GetComponent<T>();

            if (searchedComponent != null)
            {
                allComponents.Add(searchedComponent);

                if (getTransforms)
                    allTransforms.Add(tForm);
            }
        }
    }
}
