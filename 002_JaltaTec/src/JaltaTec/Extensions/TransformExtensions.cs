using UnityEngine;

namespace JaltaTec.Extensions
{
	public static class TransformExtensions
	{
		/// <summary>
		/// Рекурсивный поиск по цепочки на предмет совпадения имени узла.
		/// </summary>
		/// <param name="tform"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static Transform FindDescendant(this Transform tform, string name)
		{
			for (int i = 0, count = tform.childCount; i < count; ++i)
			{
				var child = tform.GetChild(i);

				if (child.name == name)
				{
					return child;
				}

				var inner = child.FindDescendant(name);

				if (inner != null)
				{
					return inner;
				}
			}
			return null;
		}
	}
}
