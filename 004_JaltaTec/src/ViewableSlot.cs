/*
 * Fills a static lookup from each of the four SlotState values to its serialized SlotStateData,
 * the first time any slot starts. Because the dictionary is static, every later instance skips
 * filling it and uses the data from whichever instance ran first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class ViewableSlot : MonoBehaviour
{
    [SerializeField]
    private Image m_icon;

    static private Dictionary<SlotState, SlotStateData> m_dataByState = 
        new Dictionary<SlotState, SlotStateData>();
    
    [SerializeField]
    private List<SlotStateData> m_slotStateData;
    
    void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (m_dataByState.Count > 0)
        {
            return;
        }
        
        // First() throws if the list has no entry for a state; when a state appears twice, the
        // earliest entry wins.
        m_dataByState.Add(SlotState.Normal, m_slotStateData.Where(
            (data) => data.State == SlotState.Normal).First());
        m_dataByState.Add(SlotState.Loading, m_slotStateData.Where(
            (data) => data.State == SlotState.Loading).First());
        m_dataByState.Add(SlotState.Success, m_slotStateData.Where(
            (data) => data.State == SlotState.Success).First());
        m_dataByState.Add(SlotState.Failure, m_slotStateData.Where(
            (data) => data.State == SlotState.Failure).First());
    }
}
