using System.Collections.Generic;

/// <summary>
/// BackgroundDownload impl for UnityEditor
/// </summary>
public class EditorDownloader : IBackgroundDownloader
{
	/// <summary>
	/// Operations keyed by URL; lookup and removal go by URL alone.
	/// </summary>
	readonly Dictionary<string, EditorDownloadOperation> operations = new Dictionary<string, EditorDownloadOperation>();

	public void CancelDownload( DownloadOperation operation )
	{
		EditorDownloadOperation op = operation as EditorDownloadOperation;
		// Operations from another downloader are ignored.
		if ( op == null )
		{
			return;
		}

		op.Cancel();
	}

	public DownloadOperation StartDownload( BackgroundDownloadOptions options )
	{
		// Every call makes a new operation, kept under its URL, and its request starts as it is built.
		return operations[ options.URL ] = new EditorDownloadOperation( this, options );
	}

	public DownloadOperation StartDownload( string url )
	{
		var options = new BackgroundDownloadOptions( url );
		return StartDownload( options );
	}

	public DownloadOperation GetDownloadOperation( string url )
	{
		// An unknown URL gives null rather than throwing.
		if ( !operations.ContainsKey( url ) )
		{
			return null;
		}

		return operations[ url ];
	}

	public void ClearDownload( string url )
	{
		// Removing a URL that is not present does nothing.
		operations.Remove( url );
	}
}
