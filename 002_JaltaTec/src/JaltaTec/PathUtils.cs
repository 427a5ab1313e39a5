using System;
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec
{
	public static class PathUtils
    {
		/// <summary>
		/// Преобразовать путь до папки Assets из абсолютного пути итнформационной системы
		/// в относительный для конкретного проекта Unity
		/// </summary>
		/// <param name="path">путь</param>
		/// <returns></returns>
		public static string ToRelative(string path)
		{
			// This cuts at the first "Assets" found anywhere in the path, so
			// "C:/MyAssets/p/Assets/x" keeps "Assets/p/Assets/x". If no match is found, Remove
			// throws.
			var projectPathStartIndex = path.IndexOf("Assets");
			return path.Remove(0, projectPathStartIndex);
		}
	}
}
