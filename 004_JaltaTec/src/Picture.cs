using System;
using System.IO;
using JaltaTec;
using JaltaTec.Pano;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Represents an image that can be stored externally
/// </summary>
[Serializable]
public class Picture : PictureData
{
	[SerializeField]
	string _id;
	[JsonProperty]
	public string Id
	{
		get => _id;
		protected set => _id = value;
	}

	[SerializeField]
	string _lastModDate;
	[JsonProperty]
	public string LastModDate
	{
		get => _lastModDate;
		protected set => _lastModDate = value;
	}

	public LoadingState LoadingState;

	public Picture() { }

	public Picture(string texturePath, FileSource fileSource, string mimeType = "image/jpeg", int tilesCols = 1, int tilesRows = 1)
		: base(texturePath, fileSource, mimeType, tilesCols, tilesRows)
	{
		// The id is the file name without extension, so "a/b/pic.jpg" yields "pic".
		Id = Path.GetFileNameWithoutExtension(texturePath);
		Id.IsNullOrEmpty();
	}

	/// <summary>
	/// Checks whether the file has been modified since it was first cached (locally) 
	/// </summary>
	public bool HasBeenModified()
	{
		if (FileSource != FileSource.Local)
			return false;

		// A missing file counts as modified; the date is compared as a string in the current
		// culture's format.
		return (!File.Exists(FilePath) || File.GetLastWriteTime(FilePath).ToString() != LastModDate);
	}

	public void UpdateLastModDate()
	{
		if (FileSource == FileSource.Local)
			LastModDate = File.GetLastWriteTime(FilePath).ToString();
	}

	public override string ToString() => FilePath;
}
