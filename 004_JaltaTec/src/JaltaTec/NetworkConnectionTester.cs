using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace JaltaTec
{
    /// <summary>
    /// Probes the portal gateway in the background while the app runs and keeps the last
    /// <see cref="ConnectionStatus"/>: no answer is NoConnection, a slow or 5xx answer is Warning.
    /// </summary>
    public static class NetworkConnectionTester
    {
        private static readonly TimeSpan TestInterval = TimeSpan.FromSeconds(10);
        private const float SlowResponseSeconds = 2f;
        private const int TimeoutSeconds = 5;

        private static CancellationTokenSource _cancellationTokenSource;

        /// <summary>Undefined until the first probe ends and again after Stop.</summary>
        public static ConnectionStatus Status { get; private set; } = ConnectionStatus.Undefined;

        /// <summary>A second Start while running does nothing.</summary>
        public static void Start()
        {
            if (_cancellationTokenSource != null)
                return;
            _cancellationTokenSource = new CancellationTokenSource();
            TestLoop(_cancellationTokenSource.Token);
        }

        public static void Stop()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
            Status = ConnectionStatus.Undefined;
        }

        private static async void TestLoop(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var status = await TestConnection(cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    Status = status;
                    await Task.Delay(TestInterval, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static async Task<ConnectionStatus> TestConnection(CancellationToken cancellationToken)
        {
            var startTime = Time.realtimeSinceStartup;
            using (var request = UnityWebRequest.Head(AppSettings.Gateway.Url))
            {
                request.timeout = TimeoutSeconds;
                request.SendWebRequest();
                while (!request.isDone)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Yield();
                }

                if (request.result == UnityWebRequest.Result.ConnectionError)
                    return ConnectionStatus.NoConnection;
                // Any answer proves the connection; a server error or a slow answer is only a warning.
                if (request.responseCode >= 500 || Time.realtimeSinceStartup - startTime > SlowResponseSeconds)
                    return ConnectionStatus.Warning;
                return ConnectionStatus.Ok;
            }
        }
    }
}
