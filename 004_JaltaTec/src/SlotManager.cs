/*
 * MonoBehaviour whose Start, AddPageOfSlots and AddSlot methods contain no statements.
 */
using UnityEngine;

public class SlotManager : MonoBehaviour
{
    private void Start()
    {
    }

    public void AddPageOfSlots()
    {
    }

    private void AddSlot()
    {
    }
}
