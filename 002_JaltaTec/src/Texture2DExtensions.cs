using UnityEngine;

public static class Texture2DExtensions
{
	/// <summary>
	/// Получить спрайт (картинку) из текстуры
	/// </summary>
	/// <param name="texture2D"></param>
	/// <returns></returns>
	public static Sprite GetSprite(this Texture2D texture2D)
	{
		var texWidth = texture2D.width;
		var texHeight = texture2D.height;
		var spriteRect = new Rect(0, 0, texWidth, texHeight);

		// The pivot sits at the bottom-left corner at one pixel per unit, so a 256×128 texture
		// becomes a 256×128-unit sprite.
		return Sprite.Create(texture2D, spriteRect, Vector2.zero, 1f);
	}
}
