/*
 * Models a project listing that mirrors a RemoteProject and keeps its view object and thumbnail in
 * step with it. The constructor copies the remote data and keeps the DTO, and Setup attaches the
 * view object and a default thumbnail. Update and ForceRefreshThumbnail read that view object and
 * the DTO kept by the constructor or a previous Update. Update copies the new remote fields and
 * swaps to the first gallery's thumbnail when it differs. It also reports which gallery IDs were
 * added or dropped.
 */
using System.Collections.Generic;
using System.IO;
using JaltaTec.Pano;
using UnityEngine;

/// <summary>
/// Represents a project
/// </summary>
[System.Serializable]
public partial class Project : ViewableContent
{
        public override ViewableType ViewableType => ViewableType.Project;

	public RemoteCustomSettings CustomSettingsInfo;
	public bool CustomContentComplete;

	[System.NonSerialized]
	private RemoteProject projectDTO;

	public Project()
	{
	}

	public Project(RemoteProject project, Picture thumbnail = null)
	{
		Id = project.Id;
		ParentId = project.ParentId;

		Name = project.Name;

		IsPredefined = true;

		ThumbnailTimestamp = project.ThumbnailTimestamp;
		Thumbnail = thumbnail;

		CustomSettingsInfo = project.CustomSettings;

		this.projectDTO = project;
	}

	public string ThumbnailTimestamp = "";

	public void Setup()
	{
		AssignViewObject();

		// Default thumbnail
		Thumbnail = new Picture(
			"defaultProjectThumbnail",
			FileSource.Resources);
		LoadThumbnail();

		ViewObject.Configure(this);
	}

	public Dictionary<string, bool> Update(RemoteProject remoteProject)
	{
		// updateNecessary tracks only a name change.
		bool updateNecessary = Name != remoteProject.Name;

		Name = remoteProject.Name;
		ParentId = remoteProject.ParentId;

		CustomSettingsInfo = remoteProject.CustomSettings;

		Dictionary<string, bool> replacedGalleries = RefreshGalleries(remoteProject.Galleries);


		// Try switching thumbnail if the remote version is different (or we don't have one yet)
		string galleryId = remoteProject.Galleries.Count > 0 ? remoteProject.Galleries[0].Id : "";
		string thumbnailId = !galleryId.IsNullOrEmpty() ? remoteProject.Galleries[0].ThumbnailContent.Id : "";
		if (!thumbnailId.IsNullOrEmpty())
		{
			string thumbPath = Directories.USER_GALLERIES + galleryId + "/" + thumbnailId;

			// && binds tighter than ||, so a missing Thumbnail is swapped unconditionally. An
			// existing one is swapped only if its Id or the timestamp differs and the file exists
			// on disk.
			if (Thumbnail == null || (Thumbnail.Id != thumbnailId || string.CompareOrdinal(ThumbnailTimestamp, remoteProject.ThumbnailTimestamp) != 0) && System.IO.File.Exists(thumbPath))
			{
				updateNecessary = false;
				string mimetype = remoteProject.Galleries[0].ThumbnailContent.Mime;
				SwapThumbnail(new Picture(thumbPath, FileSource.Local, mimetype));
			}
		}

		// Refresh listing after any change
		if (updateNecessary)
			ViewObject.Configure(this);

		ViewObject.SetActive(false);
		ViewObject.SetActive(true);

		this.projectDTO = remoteProject;
		return replacedGalleries;
	}
	public void ForceRefreshThumbnail()
	{
		// Switch to the first gallery's thumbnail if it is available locally
		string galleryId = projectDTO.Galleries.Count > 0 ? projectDTO.Galleries[0].Id : "";
		string thumbnailId = !galleryId.IsNullOrEmpty() ? projectDTO.Galleries[0].ThumbnailContent.Id : "";
		if (!thumbnailId.IsNullOrEmpty())
		{
			string thumbPath = Directories.USER_GALLERIES + galleryId + "/" + thumbnailId;

			if (System.IO.File.Exists(thumbPath))
			{
				string mimetype = projectDTO.Galleries[0].ThumbnailContent.Mime;
				SwapThumbnail(new Picture(thumbPath, FileSource.Local, mimetype));
			}
		}
		
		ViewObject.SetActive(false);
		ViewObject.SetActive(true);
	}

	private Dictionary<string, bool> RefreshGalleries(List<RemoteGallery> updatedGalleryList)
	{
		Dictionary<string, bool> replacedGalleryIds = new Dictionary<string, bool>();
		// Example: old galleries {g1, g2} and new {g2, g3} give {g1: false, g3: true}, where false
		// marks a dropped gallery, true a new one, and shared IDs are left out. Duplicate IDs in
		// the old list make Add throw.
		foreach (RemoteGallery gallery in projectDTO.Galleries)
			replacedGalleryIds.Add(gallery.Id, false);


		foreach (var gallery in updatedGalleryList)
		{
			if (replacedGalleryIds.ContainsKey(gallery.Id))
				replacedGalleryIds.Remove(gallery.Id);
			else
				replacedGalleryIds.Add(gallery.Id, true);
		}

		return replacedGalleryIds;
	}
}
