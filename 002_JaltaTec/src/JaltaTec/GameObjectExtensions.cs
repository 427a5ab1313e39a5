using UnityEngine;

namespace JaltaTec
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Возвращает компонент, если он есть, а если нету - добавит и вернет.
		/// </summary>
		/// <returns>The component.</returns>
		/// <param name="go">Go.</param>
		/// <typeparam name="T">Компонент</typeparam>
		public static T GetOrAddComponent<T>(this GameObject go) where T : Component
		{
			var component = go.GetComponent<T>();

			// Unity's null override also treats a destroyed or editor placeholder component as absent,
			// so AddComponent is called in those cases too.
			if (component == null)
			{
				component = go.AddComponent<T>();
			}

			return component;
		}

		/// <summary>
		/// The same for the game object a component sits on: returns its T, adding one when absent.
		/// </summary>
		public static T AddComponentIfMissing<T>(this Component component) where T : Component
		{
			return component.gameObject.GetOrAddComponent<T>();
		}

	}
}
