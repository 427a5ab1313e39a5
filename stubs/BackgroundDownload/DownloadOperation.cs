/// <summary>
/// DownloadOperation as generic CustomYieldInstruction wrapper
/// </summary>
public abstract class DownloadOperation : UnityEngine.CustomYieldInstruction
{
	/// <summary>
	/// The only failure text this base class can give; subclasses may report more detail.
	/// </summary>
	const string ERROR_MESSAGE = "Download Failed";

	protected long id;
	protected BackgroundDownloadOptions options;

	public long ID
	{
		get
		{
			return id;
		}
	}

	public string DestinationPath
	{
		get
		{
			return options.DestinationPath;
		}
	}

	public DownloadOperation( string url )
		: this( new BackgroundDownloadOptions( url ) )
	{
	}

	public DownloadOperation( BackgroundDownloadOptions options )
	{
		this.options = options;
	}

	public abstract BackgroundDownload.Utils.DownloadStatus Status { get; }
	public abstract float Progress { get; }

	/// <summary>
	/// Lets a coroutine yield on the operation until it succeeds or fails.
	/// </summary>
	public override bool keepWaiting
	{
		get
		{
			return !IsDone;
		}
	}

	public virtual bool IsDone
	{
		get
		{
			var status = Status;
			// An id of -1 or less never counts as done, whatever the status says.
			return id > -1
				&& ( status == BackgroundDownload.Utils.DownloadStatus.Successful || status == BackgroundDownload.Utils.DownloadStatus.Failed );
		}
	}

	public virtual string Error
	{
		get
		{
			if ( Status != BackgroundDownload.Utils.DownloadStatus.Failed )
			{
				return null;
			}
			return ERROR_MESSAGE;
		}
	}

	/// <summary>
	/// Lets an operation stand in for its numeric id; a null operation throws
	/// NullReferenceException here.
	/// </summary>
	public static implicit operator long( DownloadOperation op )
	{
		return op.id;
	}
}
