/*
 * Fetches the URL with the legacy WWW class as soon as the operation is built. It writes the bytes
 * to the destination only when IsDone is first read after a successful fetch.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// DownloadOperation Impl in UnityEditor
/// </summary>
public class EditorDownloadOperation : DownloadOperation
{
	WWW request;
	bool isDone, isCancelled;
	readonly EditorDownloader downloader;

	public EditorDownloadOperation( EditorDownloader downloader, BackgroundDownloadOptions options )
		: base( options )
	{
		this.downloader = downloader;
		request = new WWW( options.URL );
	}

	public override bool IsDone
	{
		get
		{
			if ( isDone )
			{
				return isDone;
			}

			var done = request.isDone;
			var err = request.error;

			isDone = isCancelled || done || !string.IsNullOrEmpty( err );

			if ( isDone )
			{
				if ( done && string.IsNullOrEmpty( err ) )
				{
					byte[] data = request.bytes;
					File.WriteAllBytes( options.DestinationPath, data );
				}

				downloader.ClearDownload( request.url );
			}

			return isDone;
		}
	}

	public override bool keepWaiting
	{
		get
		{
			return !IsDone;
		}
	}

	public override float Progress
	{
		get
		{
			if ( !string.IsNullOrEmpty( request.error ) )
			{
				return 0f;
			}
			return request.progress;
		}
	}

	public override string Error
	{
		get
		{
			if ( isCancelled )
			{
				return string.Empty;
			}

			return request.error;
		}
	}

	public override BackgroundDownload.Utils.DownloadStatus Status
	{
		get
		{
			if ( isCancelled )
			{
				return BackgroundDownload.Utils.DownloadStatus.Failed;
			}
			if ( !string.IsNullOrEmpty( request.error ) )
			{
				return BackgroundDownload.Utils.DownloadStatus.Failed;
			}
			if ( request.isDone )
			{
				return BackgroundDownload.Utils.DownloadStatus.Successful;
			}
			return BackgroundDownload.Utils.DownloadStatus.Running;
		}
	}
	public void Cancel()
	{
		if ( request != null )
		{
			if(isCancelled)
			{
				return;
			}

			request.Dispose();
			isCancelled = true;
		}
	}
}
