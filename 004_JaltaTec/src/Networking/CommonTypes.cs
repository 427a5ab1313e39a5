using System;
using SimpleJSON;
using UnityEngine;

namespace Networking
{
	public enum FollowMode
	{
		CrossTour,
		TourOnly,
		FreeRoam,
		Sticky
	}
    
    /// <summary>
    /// Provides master-client architecture for joined spectators.
    /// </summary>
	public interface ISessionController
	{
        /// <summary>
        /// The event has no arguments, so handlers must read the new master state from the
        /// controller themselves.
        /// </summary>
        event Action E_OnMasterSwitched;

		/// <summary>
		/// Called when a new gallery is selected.
		/// </summary>
		bool OnGallerySelected(Gallery gallery);

		void TakeoverSession();

		void OnMasterAcquiredPresenter();

	}

    /// <summary>
    /// Interface for functional SessionController modules
    /// </summary>
	public interface ISessionControllerModule<T> : ISessionController<T>, ISessionController where T : SessionControllerBase, new()
	{
		/// <summary>
		/// The constraint requires T to derive from SessionControllerBase and have a parameterless
		/// constructor. Any module type argument must meet both.
		/// </summary>
		SessionController<T> RootSessionController { get; }
		
		SessionControllerModuleType Type { get; }

		void Initialize(SessionController<T> sessionController);

		void ActivateModule();

		void DeactivateModule();

	}
}
