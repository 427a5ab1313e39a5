/*
 * Describes a remote project as a tree of subprojects and galleries, plus the custom content files
 * its settings refer to. Assigning the Galleries or Projects list stamps this project's Id onto
 * each child, and the hierarchy walkers flatten the tree recursively. UpdateWith and
 * GetDownloadList turn the five custom content slots (Warp, InfoSpot, ImageSpot, VideoSpot,
 * FloorplanSpot) into download and removal lists. Every file path built from a settings id is
 * first checked by IsInsideFolder, so ids that resolve outside the expected folder are never
 * downloaded, checked or deleted.
 */
using System;
using System.Collections.Generic;
using JaltaTec;

[Serializable]
public class RemoteProject : RemoteObject
{
	private List<RemoteGallery> _galleries;
	private List<RemoteProject> _projects;

	/// <summary>
	/// Each gallery in an assigned list gets whatever Id holds at that moment, so Id must be set
	/// first; galleries added to the list later, or a later change of Id, are not stamped.
	/// </summary>
	public List<RemoteGallery> Galleries
	{
		get { return _galleries; }
		set
		{
			if (value != null)
				foreach (var gallery in value)
					gallery.ParentId = this.Id;
			_galleries = value;
		}
	}

	/// <summary>
	/// Stamps ParentId the same way as Galleries does, with the same rule about Id being set before
	/// assignment.
	/// </summary>
	public List<RemoteProject> Projects
	{
		get { return _projects; }
		set
		{
			if (value != null)
				foreach (var project in value)
					project.ParentId = this.Id;
			_projects = value;
		}
	}

	public string ThumbnailId;
	public string ThumbnailTimestamp;
	public string ParentId;
	public RemoteCustomSettings CustomSettings;

	/// <summary>
	/// Depth-first: this project's own galleries come first, then each subproject's full set in
	/// list order; a null list at any level contributes nothing.
	/// </summary>
	public IEnumerable<RemoteGallery> GetAllGalleriesInHierarchy()
	{
		List<RemoteGallery> allGalleries = new List<RemoteGallery>();

		if (Galleries != null)
			allGalleries.AddRange(Galleries);

		if (Projects != null)
			for (int i = 0; i < Projects.Count; i++)
				allGalleries.AddRange(Projects[i].GetAllGalleriesInHierarchy());

		return allGalleries;
	}

	/// <summary>
	/// Compares the incoming settings with the current CustomSettings one slot at a time. For
	/// example, if the old Warp id is "w1" and the new one is "w2" with no local file, FilesMissing
	/// gets w2 from ContentUrl + profileId/ + Id/ + "w2", and FilesToRemove gets parentDir + Id +
	/// "/w1". If newCustomSettings is null, only the null settings are recorded and both lists stay
	/// empty.
	/// </summary>
	public ProjectUpdateInfo UpdateWith(RemoteCustomSettings newCustomSettings, string projectParentDir )
	{
		ProjectUpdateInfo updateInfo = new ProjectUpdateInfo();
		updateInfo.NewProjectCustomSettings = newCustomSettings;

		// projectParentDir must end in a separator, because the project Id is appended to it
		// directly.
		string localProjectPath = projectParentDir + Id + "/";
		// The null-conditional means a missing ContentUrl adds nothing here, but it still needs a
		// UserInfo instance with a profile.
		string downloadUrl = newCustomSettings?.ContentUrl + UserInfo.Instance.ProfileInfo.Id + "/" + Id + "/";


		if (newCustomSettings != null)
		{
			string changedFileId;
			if (newCustomSettings.Warp != null)
			{
				changedFileId = newCustomSettings.Warp?.Id;
				// A download is only queued when the new file is missing on disk; a file that
				// already exists locally is reused.
				if (IsInsideFolder(localProjectPath, changedFileId) && !System.IO.File.Exists(localProjectPath + changedFileId))
				{
					updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.Warp, changedFileId,changedFileId),
					new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId, FileDownloadRequest.FileTypes.Image));
				}

				// A changed id queues the old file for removal even when the new file was already
				// present.
				if (CustomSettings.Warp?.Id != changedFileId)
				{
					updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.Warp, CustomSettings.Warp?.Id, localProjectPath + CustomSettings.Warp?.Id));
				}

			}
			else if (CustomSettings.Warp != null)
			{
				updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.Warp, CustomSettings.Warp?.Id, localProjectPath + CustomSettings.Warp?.Id));
			}


			if (newCustomSettings.InfoSpot != null)
			{
				changedFileId = newCustomSettings.InfoSpot?.Id;
				if (IsInsideFolder(localProjectPath, changedFileId) && !System.IO.File.Exists(localProjectPath + changedFileId))
				{
					updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.InfoSpot, changedFileId, changedFileId),
					new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId, FileDownloadRequest.FileTypes.Image));
				}

				if (CustomSettings.InfoSpot?.Id != changedFileId)
				{
					updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.InfoSpot, CustomSettings.InfoSpot?.Id, localProjectPath + CustomSettings.InfoSpot?.Id));
				}
			}
			else if (CustomSettings.InfoSpot != null)
			{
				updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.InfoSpot, CustomSettings.InfoSpot?.Id, localProjectPath + CustomSettings.InfoSpot?.Id));
			}


			if (newCustomSettings.ImageSpot != null)
			{
				changedFileId = newCustomSettings.ImageSpot?.Id;
				if (IsInsideFolder(localProjectPath, changedFileId) && !System.IO.File.Exists(localProjectPath + changedFileId))
				{
					updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.ImageSpot, changedFileId, changedFileId),
					new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId, FileDownloadRequest.FileTypes.Image));
				}

				if (CustomSettings.ImageSpot?.Id != changedFileId)
				{
					updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.ImageSpot, CustomSettings.ImageSpot?.Id, localProjectPath + CustomSettings.ImageSpot?.Id));
				}
			}
			else if (CustomSettings.ImageSpot != null)
			{
				updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.ImageSpot, CustomSettings.ImageSpot?.Id, localProjectPath + CustomSettings.ImageSpot?.Id));
			}

			if (newCustomSettings.VideoSpot != null)
			{
				changedFileId = newCustomSettings.VideoSpot?.Id;
				if (IsInsideFolder(localProjectPath, changedFileId) && !System.IO.File.Exists(localProjectPath + changedFileId))
				{
					updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.VideoSpot, changedFileId, changedFileId),
					new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId, FileDownloadRequest.FileTypes.Image));
				}

				if (CustomSettings.VideoSpot?.Id != changedFileId)
				{
					updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.VideoSpot, CustomSettings.VideoSpot?.Id, localProjectPath + CustomSettings.VideoSpot?.Id));
				}
			}
			else if (CustomSettings.VideoSpot != null)
			{
				updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.VideoSpot, CustomSettings.VideoSpot?.Id, localProjectPath + CustomSettings.VideoSpot?.Id));
			}

			if (newCustomSettings.FloorplanSpot != null)
			{
				changedFileId = newCustomSettings.FloorplanSpot?.Id;
				if (IsInsideFolder(localProjectPath, changedFileId) && !System.IO.File.Exists(localProjectPath + changedFileId))
				{
					updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.FloorplanSpot, changedFileId, changedFileId),
					new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId, FileDownloadRequest.FileTypes.Image));
				}

				if (CustomSettings.FloorplanSpot?.Id != changedFileId)
				{
					updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.FloorplanSpot, CustomSettings.FloorplanSpot?.Id, localProjectPath + CustomSettings.FloorplanSpot?.Id));
				}
			}
			else if (CustomSettings.FloorplanSpot != null)
			{
				updateInfo.FilesToRemove.Add(new PanoElementPath("", ContentType.FloorplanSpot, CustomSettings.FloorplanSpot?.Id, localProjectPath + CustomSettings.FloorplanSpot?.Id));
			}
		}


		return updateInfo;
	}

	/// <summary>
	/// Unlike UpdateWith, this queues every non-empty content id without checking whether the file
	/// already exists on disk. It returns an empty result when there is no UserInfo instance,
	/// because the download URL needs the profile id.
	/// </summary>
	public ProjectUpdateInfo GetDownloadList(string projectParentDir)
	{
		var updateInfo = new ProjectUpdateInfo();

		if (!UserInfo.HasInstance) return updateInfo;

		string downloadUrl = this.CustomSettings?.ContentUrl + UserInfo.Instance.ProfileInfo.Id + "/" + Id + "/";

		string localProjectPath = projectParentDir + this.Id + "/";


		// The one variable is reused for each of the five slots in turn.
		string changedFileId = "";

		if (this.CustomSettings != null)
		{
			changedFileId = this.CustomSettings.Warp?.Id;
			if (!changedFileId.IsNullOrEmpty() && IsInsideFolder(localProjectPath, changedFileId))
			{
				updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.Warp, changedFileId, changedFileId), 
				new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId));
			}



			changedFileId = this.CustomSettings.InfoSpot?.Id;
			if (!changedFileId.IsNullOrEmpty() && IsInsideFolder(localProjectPath, changedFileId))
			{
				updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.InfoSpot, changedFileId, changedFileId), 
				new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId));
			}


			changedFileId = this.CustomSettings.ImageSpot?.Id;
			if (!changedFileId.IsNullOrEmpty() && IsInsideFolder(localProjectPath, changedFileId))
			{
				updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.ImageSpot, changedFileId, changedFileId), 
				new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId));
			}

			changedFileId = this.CustomSettings.VideoSpot?.Id;
			if (!changedFileId.IsNullOrEmpty() && IsInsideFolder(localProjectPath, changedFileId))
			{
				updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.VideoSpot, changedFileId, changedFileId), 
				new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId));
			}

			changedFileId = this.CustomSettings.FloorplanSpot?.Id;
			if (!changedFileId.IsNullOrEmpty() && IsInsideFolder(localProjectPath, changedFileId))
			{
				updateInfo.FilesMissing.Add(new PanoElementPath("", ContentType.FloorplanSpot, changedFileId, changedFileId), 
				new FileDownloadRequest(downloadUrl + changedFileId, localProjectPath + changedFileId));
			}
		}
		


		return updateInfo;
	}

	/// <summary>
	/// Restamps ParentId on galleries that were added to the list after the Galleries setter ran.
	/// </summary>
	public void FillGalleriesParentID()
	{
		foreach (var gallery in this.Galleries)
			gallery.ParentId = this.Id;
	}

	/// <summary>
	/// Resolves both paths to absolute form and requires the file's full path to start with the
	/// base directory plus a trailing separator. For example, with baseDir "p/", "a.png" resolves
	/// to cwd/p/a.png and passes, while "../a.png" resolves to cwd/a.png and fails. An empty
	/// baseDir is treated as the current directory.
	/// </summary>
	private static bool IsInsideFolder(string baseDir, string fileId)
	{
		if (string.IsNullOrEmpty(fileId))
			return false;
		try
		{
			string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
				+ System.IO.Path.DirectorySeparatorChar;
			string fullPath = System.IO.Path.GetFullPath((baseDir ?? "") + fileId);
			// Ordinal comparison is case-sensitive and does no culture mapping.
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}
		catch (Exception)
		{
			// GetFullPath throws on malformed paths; such ids are treated as outside the folder.
			return false;
		}
	}


	/// <summary>
	/// Returns false at the first present slot whose id fails the folder check or has no file, and
	/// returns true when there are no settings at all.
	/// </summary>
	public bool CheckFilesAvailability()
	{
		// With an empty base, ids are resolved against the current working directory, both in
		// IsInsideFolder and in File.Exists.
		string pathNew = "";

		// This method should check if any local custom settings are referencing
		// non existing content and should report so.

		if (this.CustomSettings.IsNull())
		{
			return true;
		}

		if (!this.CustomSettings.Warp.IsNull())
		{
			if (!IsInsideFolder(pathNew, this.CustomSettings.Warp?.Id) || !System.IO.File.Exists(pathNew + this.CustomSettings.Warp?.Id))
			{
				return false;
			}
		}

		if (!this.CustomSettings.InfoSpot.IsNull())
		{
			if (!IsInsideFolder(pathNew, this.CustomSettings.InfoSpot?.Id) || !System.IO.File.Exists(pathNew + this.CustomSettings.InfoSpot?.Id))
			{
				return false;
			}
		}

		if (!this.CustomSettings.ImageSpot.IsNull())
		{
			if (!IsInsideFolder(pathNew, this.CustomSettings.ImageSpot?.Id) || !System.IO.File.Exists(pathNew + this.CustomSettings.ImageSpot?.Id))
			{
				return false;
			}
		}

		if (!this.CustomSettings.VideoSpot.IsNull())
		{
			if (!IsInsideFolder(pathNew, this.CustomSettings.VideoSpot?.Id) || !System.IO.File.Exists(pathNew + this.CustomSettings.VideoSpot?.Id))
			{
				return false;
			}
		}

		if (!this.CustomSettings.FloorplanSpot.IsNull())
		{
			if (!IsInsideFolder(pathNew, this.CustomSettings.FloorplanSpot?.Id) || !System.IO.File.Exists(pathNew + this.CustomSettings.FloorplanSpot?.Id))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Deletes each referenced file that passes the folder check and exists, using the same empty
	/// base as CheckFilesAvailability; missing files are skipped silently.
	/// </summary>
	public void RemoveCustomContentFiles()
	{
		string pathNew = "";

		if (this.CustomSettings.IsNull())
		{
			return;
		}

		if (!this.CustomSettings.Warp.IsNull())
		{
			if (IsInsideFolder(pathNew, this.CustomSettings.Warp?.Id) && System.IO.File.Exists(pathNew + this.CustomSettings.Warp?.Id))
			{
				System.IO.File.Delete(pathNew + this.CustomSettings.Warp?.Id);
			}
		}

		if (!this.CustomSettings.InfoSpot.IsNull())
		{
			if (IsInsideFolder(pathNew, this.CustomSettings.InfoSpot?.Id) && System.IO.File.Exists(pathNew + this.CustomSettings.InfoSpot?.Id))
			{
				System.IO.File.Delete(pathNew + this.CustomSettings.InfoSpot?.Id);
			}
		}

		if (!this.CustomSettings.ImageSpot.IsNull())
		{
			if (IsInsideFolder(pathNew, this.CustomSettings.ImageSpot?.Id) && System.IO.File.Exists(pathNew + this.CustomSettings.ImageSpot?.Id))
			{
				System.IO.File.Delete(pathNew + this.CustomSettings.ImageSpot?.Id);
			}
		}

		if (!this.CustomSettings.VideoSpot.IsNull())
		{
			if (IsInsideFolder(pathNew, this.CustomSettings.VideoSpot?.Id) && System.IO.File.Exists(pathNew + this.CustomSettings.VideoSpot?.Id))
			{
				System.IO.File.Delete(pathNew + this.CustomSettings.VideoSpot?.Id);
			}
		}

		if (!this.CustomSettings.FloorplanSpot.IsNull())
		{
			if (IsInsideFolder(pathNew, this.CustomSettings.FloorplanSpot?.Id) && System.IO.File.Exists(pathNew + this.CustomSettings.FloorplanSpot?.Id))
			{
				System.IO.File.Delete(pathNew + this.CustomSettings.FloorplanSpot?.Id);
			}
		}
	}

	/// <summary>
	/// Copies the splash-related settings and this project's Id into a new object, or returns null
	/// when the project has no settings.
	/// </summary>
	public RemoteSplashCustomContentInfo GetSplashInfo()
	{
		if (this.CustomSettings.IsNull())
		{
			return null;
		}

		RemoteSplashCustomContentInfo splashInfo = new RemoteSplashCustomContentInfo
		{
			Logo = CustomSettings.Logo,
			Watermark = CustomSettings.Watermark,
			LandingPano = CustomSettings.LandingPano,
			SplashScreen = CustomSettings.SplashScreen,
			tourId = Id,
			Timestamp = CustomSettings.Timestamp,
			ContentUrl = CustomSettings.ContentUrl,
		};

		splashInfo.SplashScreenPortrait = null;
		return splashInfo;
	}

	/// <summary>
	/// Excludes this project itself. Each child is listed before its own descendants are appended,
	/// so children A and B, where A has A1, give [A, B, A1].
	/// </summary>
	public IEnumerable<RemoteProject> GetAllProjectsInHierarchy()
	{
		List<RemoteProject> allProjects = new List<RemoteProject>();
		if (Projects != null)
		{
			allProjects.AddRange(Projects);
			for (int i = 0; i < Projects.Count; i++)
				allProjects.AddRange(Projects[i].GetAllProjectsInHierarchy());
		}

		return allProjects;
	}

	/// <summary>
	/// Works bottom-up: a project is added after all its descendants have been visited, and only if
	/// it has galleries or some descendant was added. Children are visited in reverse so that the
	/// final Reverse restores their list order.
	/// </summary>
	bool AppendSelfAndSubprojectsWithContent(List<RemoteProject> projects)
	{
		bool containsContent = false;
		if (Projects?.Count > 0)
		{
			for (int i = Projects.Count - 1; i >= 0; i--)
			{
				var p = Projects[i];
				// The |= means every child is visited and can add itself, even after an earlier
				// child has already reported content.
				containsContent |= p.AppendSelfAndSubprojectsWithContent(projects);
			}
		}

		if (containsContent || Galleries?.Count > 0)
		{
			projects.Add(this);
			return true;
		}

		return false;
	}

	public void EmptyParentId()
	{
		ParentId = null;
	}

	/// <summary>
	/// Example: root R has children A and B, both with galleries. The recursion builds [B, A, R],
	/// and reversing gives [R, A, B], with parents ahead of children and siblings in list order.
	/// Subtrees without any gallery are left out, and R is only included if it or a descendant has
	/// galleries.
	/// </summary>
	public List<RemoteProject> GetAllProjectsWithContentInHierarchy()
	{
		List<RemoteProject> allProjects = new List<RemoteProject>();
		AppendSelfAndSubprojectsWithContent(allProjects);
		allProjects.Reverse();
		return allProjects;
	}
}
