using UnityEngine;

namespace JaltaTec
{
	public static class MonoBehaviourExtensions
	{
		/// <summary>
		/// Получить компонент если у комопнента null
		/// </summary>
		public static T GetComponentIfNull<T>(this MonoBehaviour behaviour, T component)
		where T : Component
		{
			// The cast to Object applies Unity's null check, so a destroyed component is also
			// replaced by a lookup.
			return ((Object)component == null) ? behaviour.GetComponent<T>() : component;
		}
	}
}
