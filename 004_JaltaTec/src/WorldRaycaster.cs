/*
 * Graphic raycaster whose sort priority comes from a serialized value, so the EventSystem can rank
 * its hits against other raycasters.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldRaycaster : GraphicRaycaster
{
    [SerializeField] int SortOrder;

    public override int sortOrderPriority
    {
        get
        {
            return SortOrder;
        }
    }
}
