using System;
using JaltaTec;
using UnityEngine;

/// <summary>
/// Container class for info needed to add a texture load task to the texture load queue
/// </summary>
public class LoadTextureTask
{
	/// <summary>
	/// A queued texture load: the file to read, its settings, and the callback that receives the
	/// loaded textures.
	/// </summary>
	public string Filepath { get; private set; }
	public TextureLoadSettings Settings { get; private set; }
	/// <summary>
	/// The callback takes an array, so one file can yield several textures, such as separate stereo
	/// eyes.
	/// </summary>
	public Action<Texture2D[]> OnTexturesLoaded { get; private set; }

	public LoadTextureTask(string filepath, TextureLoadSettings settings, Action<Texture2D[]> onTexturesLoaded)
	{
		Filepath = filepath;
		Settings = settings;
		OnTexturesLoaded = onTexturesLoaded;
	}
}
