/*
 * Callbacks for objects that react when a raycast starts and stops hitting them.
 */
namespace JaltaTec
{
    public interface IInteractable
    {
        public void OnRaycastEnter();
        public void OnRaycastExit();
    }
}
