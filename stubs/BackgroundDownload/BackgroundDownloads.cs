// Stand-in for the BackgroundDownload plug-in's entry points (BackgroundDownloads, BackgroundDownloadOptions,
// IBackgroundDownloader); the plug-in's operations and editor downloader are the project's own files.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class BackgroundDownloadOptions
{
    public string URL { get; }
    public string DestinationPath { get; private set; }

    public BackgroundDownloadOptions(string url)
    {
        URL = url;
    }

    public void SetDestinationPath(string path)
    {
        DestinationPath = path;
    }
}

/// <summary>A platform downloader. Its methods (StartDownload, ...) use the project's DownloadOperation,
/// which this assembly cannot name, so the interface only marks the implementations.</summary>
public interface IBackgroundDownloader
{
}

public static class BackgroundDownloads
{
    private static IBackgroundDownloader s_Downloader;

    /// <summary>The downloader in use: by default the first IBackgroundDownloader class of the loaded
    /// assemblies (the project's EditorDownloader, which fetches through WWW and so through the host map).</summary>
    public static IBackgroundDownloader Downloader
    {
        get => s_Downloader ??= (IBackgroundDownloader)Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic).SelectMany(Types)
            .First(t => typeof(IBackgroundDownloader).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface));
        set => s_Downloader = value;
    }

    /// <summary>
    /// Starts the download and returns the downloader's operation (the project's DownloadOperation, typed
    /// dynamic here). Like the system service, the download goes on by itself: the operation is polled
    /// every frame until done, which writes the file to the destination path.
    /// </summary>
    public static dynamic StartDownload(BackgroundDownloadOptions options)
    {
        dynamic downloader = Downloader;
        var operation = downloader.StartDownload(options);
        Poll(operation);
        return operation;
    }

    private static async void Poll(CustomYieldInstruction operation)
    {
        await operation;
    }

    private static Type[] Types(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null).ToArray();
        }
    }
}
