namespace JaltaTec
{
	/// <summary>
	/// Settings to configure loading a texture
	/// </summary>
	/// <param name="isRight">True if the texture being loaded is to be used on the right side of a stereo panoramic, otherwise false</param>
	/// <param name="contentId">The ID of the content the texture is for</param>
	public class TextureLoadSettings
	{
		/// <summary>
		/// Selects the right-eye half of a stereo texture when true.
		/// </summary>
		public bool IsRightEye { get; set; }
		public string ContentId { get; set; }

		public TextureLoadSettings(bool isRight, string contentId)
		{
			IsRightEye = isRight;
			ContentId = contentId;
		}
	}

}
