/*
 * Item in the world: when the Player's collider enters its trigger, it hands its information to
 * the manager's PickupItem and destroys itself.
 */
using UnityEngine;

namespace UltimateRadialMenuExample.CharacterInventory2D
{
    public class WorldItem : MonoBehaviour
    {
        public CharacterInventoryGameManager myManager;
        public CharacterInventoryGameManager.ItemInformation myInformation;

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.name == "Player")
            {
                myManager.PickupItem(myInformation);

                Destroy(gameObject);
            }
        }
    }
}
