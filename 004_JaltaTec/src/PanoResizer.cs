/*
 * Front end for resizing panorama images through a platform plugin. A synchronous call returns a
 * response built from the plugin's result string. An asynchronous request is stored by its input
 * path until the plugin reports back through OnAsyncPanoResized, which looks the request up,
 * invokes its OperationFinished callback and removes it. Results arrive as pipe-separated text
 * holding a success flag, a scaled flag and the input path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

public class PanoResizer : MonoSingleton<PanoResizer>
{
    private IPanoResizerPlugin _platformPlugin;

    protected override void InitializeInstance() { }

    public static PanoResizeResponse ResizePano(PanoResizeRequest request)
    {
        return Instance.ResizePano_Instance(request);
    }

    public static void ResizePanoAsync(PanoResizeRequest request)
    {
        Instance.ResizePanoAsync_Instance(request);
    }

    private PanoResizeResponse ResizePano_Instance(PanoResizeRequest request)
    {
        OutputParams outputParams = new OutputParams(_platformPlugin.ResizePano(request));
        return new PanoResizeResponse(outputParams.IsOperationSuccessful, outputParams.WasScaled, request);
    }

    private void ResizePanoAsync_Instance(PanoResizeRequest request)
    { 
        // Requests are keyed by input path, so Dictionary.Add throws if a request for the same
        // input path is still pending.
        _requests.Add(request.InputPath, request);
        _platformPlugin.ResizePanoAsync(request);
    }

    public void OnAsyncPanoResized(string parameters)
    {
        OutputParams outputParams = new OutputParams(parameters);
        
        // The indexer throws if the reported path has no pending request. The entry is removed
        // only after the callback returns, so an exception in the callback leaves it in place.
        PanoResizeRequest request = _requests[outputParams.InputPath];
        PanoResizeResponse response = new PanoResizeResponse(outputParams.IsOperationSuccessful, outputParams.WasScaled, request);
        request.OperationFinished.Invoke(response);

        _requests.Remove(outputParams.InputPath);
    }

    private void OnDestroy()
    {
        if (_platformPlugin != null)
            _platformPlugin.Dispose();
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    private class OutputParams
    {
        public bool IsOperationSuccessful;
        public bool WasScaled;
        public string InputPath;

        private string m_paramString;

        public OutputParams(string paramString)
        {
            m_paramString = paramString;
            // For example, "True|False|/data/p.jpg" gives success true, not scaled, and input path
            // /data/p.jpg. Parsing throws if a flag is not a boolean or a part is missing.
            string[] parameters = paramString.Split('|');
            IsOperationSuccessful = bool.Parse(parameters[0]);
            WasScaled = bool.Parse(parameters[1]);
            InputPath = parameters[2];
        }

        public override string ToString()
        {
            return m_paramString;
        }
    }

    private readonly Dictionary<string, PanoResizeRequest> _requests = new Dictionary<string, PanoResizeRequest>();
}

public class PanoResizeRequest
{
    public Action<PanoResizeResponse> OperationFinished;

    public string InputPath { get; protected set; }
    public string OutputPath { get; protected set; }
    public int MaxSize { get; protected set; }
    public bool UseFilter { get; protected set; }

    public PanoResizeRequest(string inputPath, string outputPath, Action<PanoResizeResponse> operationFinished, int maxSize, bool useFilter = true)
    {
        InputPath = inputPath;
        OutputPath = outputPath;
        MaxSize = maxSize;
        UseFilter = useFilter;
        OperationFinished = operationFinished;
    }
}

public class PanoResizeResponse
{
    public bool IsOperationSuccessful { get; protected set; }
    public bool WasScaled { get; protected set; }
    public PanoResizeRequest Request { get; protected set; }

    public PanoResizeResponse(bool isOperationSuccessful, bool wasScaled, PanoResizeRequest request)
    {
        IsOperationSuccessful = isOperationSuccessful;
        WasScaled = wasScaled;
        Request = request;
    }
}
