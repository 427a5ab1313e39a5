/*
 * Requests that notify subscribers when resolved. Each handler goes into l_addedActions, and a
 * parameterless relay wrapping it goes into l_relayedActions at the same index. Resolve stores the
 * response and runs the relays. The typed subclass wraps its handlers so they receive the response
 * cast to TResponse.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec
{
	public abstract class Request<TResponse> : Request where TResponse : Response
	{
		public event Action<TResponse> E_OnRequestResolved
		{
			add
			{
				SubscribeToRequestResolvedEvent(value);
			}
			remove
			{
				UnsubscribeFromRequestResolvedEvent(value);
			}
		}

		protected void SubscribeToRequestResolvedEvent(Action<TResponse> e_onRequestResolved)
		{
			l_addedActions.Add(e_onRequestResolved);
			// The cast runs at resolve time, so passing a response of another type to the base
			// Resolve throws InvalidCastException here.
			l_relayedActions.Add(() => e_onRequestResolved((TResponse) response));
		}

		protected void UnsubscribeFromRequestResolvedEvent(Action<TResponse> e_onRequestResolved)
		{
			// Lookup uses delegate equality, and with duplicates the first match is removed. A
			// handler that was never added gives -1, which makes RemoveAt throw.
			var actionIndex = l_addedActions.IndexOf(e_onRequestResolved);
			l_addedActions.RemoveAt(actionIndex);
			l_relayedActions.RemoveAt(actionIndex);
		}

		public void Resolve(TResponse response)
		{
			base.Resolve(response);
		}
	}

	public abstract class Request
	{
		public event Action<Response> E_OnRequestResolved
		{
			add
			{
				SubscribeToRequestResolvedEvent(value);
			}
			remove
			{
				UnsubscribeFromRequestResolvedEvent(value);
			}
		}

		protected Response response;
		/// <summary>
		/// The indexes of these two lists must stay paired, because unsubscribing removes the same
		/// position from both.
		/// </summary>
		protected List<object> l_addedActions = new List<object>();
		protected List<Action> l_relayedActions = new List<Action>();

		protected void SubscribeToRequestResolvedEvent(Action<Response> e_onRequestResolved)
		{
			l_addedActions.Add(e_onRequestResolved);
			l_relayedActions.Add(() => e_onRequestResolved(response));
		}

		protected void UnsubscribeFromRequestResolvedEvent(Action<Response> e_onRequestResolved)
		{
			var actionIndex = l_addedActions.IndexOf(e_onRequestResolved);
			l_addedActions.RemoveAt(actionIndex);
			l_relayedActions.RemoveAt(actionIndex);
		}

		/// <summary>
		/// Can be resolved again; each call re-notifies every subscriber. Subscribing or
		/// unsubscribing from inside a handler takes effect on the next call.
		/// </summary>
		public void Resolve(Response response)
		{
			this.response = response;
			foreach (var relayedAction in l_relayedActions.ToArray())
			{
				relayedAction?.Invoke();
			}
		}
	}
}
