/*
 * Base for a one-shot job on a request: subclasses override Run and call OnProcessFinished when
 * done, which raises E_OnProcessFinished.
 */
using System;

namespace JaltaTec
{
	public abstract class Process<T> where T : Request
	{
		public event Action<Process<T>> E_OnProcessFinished;

		protected T _request;
		/// <summary>
		/// Both request and Request read and write the same _request field.
		/// </summary>
		protected T request { get => _request; set => _request = value; }
		protected T Request { get => _request; set => _request = value; }

		public virtual void Run(T request)
		{

		}

		protected virtual void OnProcessFinished()
		{
			E_OnProcessFinished?.Invoke(this);
		}
	}
}
