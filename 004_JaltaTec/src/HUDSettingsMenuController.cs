/*
 * Lays out the child elements that implement ISortable in a row along one direction. Start
 * collects them once, inactive ones included, and Repaint sorts them by Priority and gives each
 * active one the next slot, so hidden elements leave no gap. Repaint can be called again after
 * elements are shown or hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDSettingsMenuController : MonoBehaviour
{
    [SerializeField] private Vector2 _direction = Vector2.left;
    [SerializeField] private int _offset = 45;

    private readonly List<ISortable> _buttons = new List<ISortable>();

    void Start()
    {
        _buttons.AddRange(GetComponentsInChildren<ISortable>(true));
        Repaint();
    }

    public void Repaint()
    {
        // Sort by priority
        _buttons.Sort(new SortableComparer());

        int numberOfActiveButtons = 0;

        for (int i = 0; i < _buttons.Count; i++)
        {
            if (!_buttons[i].gameObject.activeInHierarchy)
            {
                continue;
            }

            RectTransform rt = _buttons[i].gameObject.GetComponent<RectTransform>();
            // The post-increment puts the first active element at zero; with the defaults the
            // third sits at 2 * 45 = 90 units to the left.
            rt.anchoredPosition = _direction * (numberOfActiveButtons++ * _offset);
        }
    }
}

public class SortableComparer : IComparer<ISortable>
{
    public int Compare(ISortable x, ISortable y) {
        // Null items sort before any item, and the rest sort by ascending Priority.
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x == null)
        {
            return -1;
        }

        if (y == null)
        {
            return 1;
        }

        return x.Priority.CompareTo(y.Priority);
    }
}
