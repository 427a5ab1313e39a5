/*
 * Pools scene element views built from a prefab loaded from Resources, all parented under one
 * shared "SceneElementsCanvas". The constructor loads the prefab, finds or creates the canvas,
 * then pre-creates the requested number of views, each initialized and left inactive. GetElement
 * pops and activates a view, creating a new one when the stack is empty, and PoolElement clears,
 * deactivates and pushes it back. Pushing does not check for duplicates, so a view returned twice
 * can later be handed out twice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.Pano
{
    public class SceneElementPool
                                <T, U>
    where T        : SceneElement
    where U        : SceneElementView
                            <T, U>
    {
        /// <summary>
        /// Counts every view ever created, used only to give each a distinct name; it is never
        /// decreased when views are handed out.
        /// </summary>
        private int poolCount;
        private GameObject sceneElementPrefab;
        private Transform sceneElementCanvasTransform;
        private Stack<U> pool = new Stack<U>();

        public SceneElementPool(int capacity, string prefabPath)
        {
            // Resources.Load returns null for an unknown path, and instantiating from it then
            // fails in the fill step below.
            sceneElementPrefab = UnityEngine.Resources.Load<GameObject>(prefabPath);
            CreateSceneElementsCanvas();
            FillThePool(capacity);
        }

        private void FillThePool(int capacity)
        {
            for (int i = 0; i < capacity; i++)
            {
                AddNewElementToPool();
            }
        }

        public List<U> GetElements(int count)
        {
            var elements = new List<U>();

            for (int i = 0; i < count; i++)
            {
                elements.Add(GetElement());
            }

            return elements;
        }

        public U GetElement()
        {
            // The pool has no upper bound: an empty stack makes a new view, so a burst of requests
            // keeps every created view alive afterwards.
            if (pool.Count == 0)
            {
                AddNewElementToPool();
            }

            U element = pool.Pop();
            element.SetObjectActive(true);
            return element;
        }

        public void PoolElements(List<U> elements)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                PoolElement(elements[i]);
            }
        }

        public void PoolElement(U element)
        {
            CleanUpSceneElement(element);
            element.SetObjectActive(false);
            // The view is pushed back so that later requests reuse it
            // instead of creating new objects.
            pool.Push(element);
        }

        private void CleanUpSceneElement(U element)
        {
            element.Clear();
        }

        private void AddNewElementToPool()
        {
            GameObject newElementObject = UnityEngine.Object.Instantiate(sceneElementPrefab);
            // Names follow the pattern of the view type's full name, an underscore and the
            // creation index, e.g. the fourth view ends in "_3".
            newElementObject.name = typeof(U).ToString() + "_" + poolCount;
            newElementObject.transform.SetParent(sceneElementCanvasTransform);
            // The view component may sit on a child of the instantiated object.
            var newElement = newElementObject.GetComponentInChildren<U>();
            newElement.Initialize();
            newElement.SetObjectActive(false);
            pool.Push(newElement);
            poolCount++;
        }

        private void CreateSceneElementsCanvas()
        {
            // Reusing an existing object by name lets every pool share one canvas;
            // GetOrAddComponent below adds only the components it lacks.
            GameObject canvasObject = GameObject.Find("SceneElementsCanvas") ?? new GameObject("SceneElementsCanvas");

            var scaler = canvasObject.GetOrAddComponent<CanvasScaler>();
            var canvas = canvasObject.GetOrAddComponent<Canvas>();
            canvasObject.GetOrAddComponent<GraphicRaycaster>();

            sceneElementCanvasTransform = canvasObject.transform;

            scaler.referencePixelsPerUnit = 1;
            scaler.dynamicPixelsPerUnit = 4;

            // Sorts this canvas below canvases left at the default order 0.
            canvas.sortingOrder = -1;
        }
    }
}
