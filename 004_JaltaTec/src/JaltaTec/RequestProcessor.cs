/*
 * Creates a process for a request, holds a reference to it while it runs and drops it once it
 * reports finished.
 */
using System.Collections.Generic;

namespace JaltaTec
{
	public class RequestProcessor<TRequest> where TRequest : Request
	{
		private static RequestProcessor<TRequest> _instance;

		public static RequestProcessor<TRequest> Instance
		{
			get
			{
				// Static fields are per closed generic type, so each TRequest gets its own
				// processor.
				return _instance == null
					? _instance = new RequestProcessor<TRequest>()
					: _instance;
			}
		}

		private List<Process<TRequest>> l_processes = new List<Process<TRequest>>();

		public void RunProcessFromRequest<TProcess>(TRequest request) where TProcess : Process<TRequest>, new()
		{
			TProcess processInstance = new TProcess();
			l_processes.Add(processInstance);
			// Subscribing before Run matters: a process that finishes synchronously inside Run is
			// still removed from the list.
			processInstance.E_OnProcessFinished += OnProcessFinished;
			processInstance.Run(request);
		}

		/// <summary>
		/// Subscribed to each process as it is run, so a finished process is released.
		/// </summary>
		private void OnProcessFinished(Process<TRequest> process)
		{
			l_processes.Remove(process);
		}
	}
}
