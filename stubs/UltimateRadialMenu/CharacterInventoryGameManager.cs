// Stand-in for the UltimateRadialMenu asset's CharacterInventory2D example manager, whose WorldItem script is in the
// program's files: picked-up items go into the inventory list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateRadialMenuExample.CharacterInventory2D
{
    public class CharacterInventoryGameManager : MonoBehaviour
    {
        [Serializable]
        public class ItemInformation
        {
        }

        public List<ItemInformation> Inventory = new List<ItemInformation>();

        public void PickupItem(ItemInformation info) => Inventory.Add(info);
    }
}
