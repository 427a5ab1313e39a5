/*
 * Tracks a fixed set of preconditions for network actions as one bit mask: galleries finished
 * loading, lobby connection, premium user, logged-in user and space id. Each requirement object
 * watches its own source and raises E_Updated. The singleton then rebuilds
 * CurrentlyMetRequirements from scratch and pushes the mask to every registered monitor, which
 * checks its own subset. Requirements are built once in InitializeInstance, after the
 * NetStateManager instance is fetched. Monitors can be added or removed at any time.
 */
using System;
using System.Collections.Generic;
using JaltaTec.Settings;

namespace Networking
{
    public class NetActionRequirements : MonoSingleton<NetActionRequirements>
    {
        // Fields -------------------------------------------------------------------------------
        NetStateManager m_netStateManager = null;

        /// <summary>
        /// Monitors that receive the new mask after every recomputation.
        /// </summary>
        List<NetActionRequirementsMonitor> m_monitors = new List<NetActionRequirementsMonitor>();
        /// <summary>
        /// Active requirements. Each one has CheckRequirements subscribed to its E_Updated.
        /// </summary>
        List<NetActionRequirement> m_connectionRequirements = new List<NetActionRequirement>();

        private NetActionRequirementType _currentlyMetRequirements;

        // Accessors ----------------------------------------------------------------------------
        public NetActionRequirementType CurrentlyMetRequirements
        {
            get => _currentlyMetRequirements;
            private set
            {
                _currentlyMetRequirements = value;
                // Takes the complement of the met mask within the lowest N bits, where N is the
                // number of enum values. This holds only if each value is a distinct low bit.
                // Example with 3 values: mask (1<<3)-1 = 7, and met 5 (101) gives not met 2 (010).
                CurrentlyNotMetRequirements = (NetActionRequirementType)(((1 << Enum.GetValues(typeof(NetActionRequirementType)).Length) - 1) ^ ((int)CurrentlyMetRequirements));
            }
        }
        public NetActionRequirementType CurrentlyNotMetRequirements { get; private set; }

        // Class API ----------------------------------------------------------------------------
        public void AddMonitor(NetActionRequirementsMonitor monitor)
        {
            m_monitors.Add(monitor);
            // A new monitor is tested against the current mask at once, so it learns the state
            // without waiting for the next change.
            UpdateMonitor(monitor);
        }
        public void RemoveMonitor(NetActionRequirementsMonitor monitor)
        {
            m_monitors.Remove(monitor);
        }

		// Helper Methods -----------------------------------------------------------------------
		protected override void InitializeInstance()
		{
			// The manager is fetched first because the lobby requirement is given it when created.
			InitializeComponents();
			InitializeRequirements();
		}

        private void InitializeRequirements()
        {
            // Assigning through the property also sets CurrentlyNotMetRequirements to every bit.
            CurrentlyMetRequirements = (NetActionRequirementType)( 0 );

			AddRequirement(NetActionRequirement.GalleriesDownloaded());
			AddRequirement(NetActionRequirement.LobbyConnection(m_netStateManager));
			AddRequirement(NetActionRequirement.PremiumUser());
			AddRequirement(NetActionRequirement.UserLoggedIn());
            AddRequirement(NetActionRequirement.SpaceIdPresent());

            // Requirements set their initial IsMet in their constructors without raising
            // E_Updated, so this pass builds the first real mask.
            CheckRequirements();
        }

        private void InitializeComponents()
        {
            m_netStateManager = MonoSingleton<NetStateManager>.Instance;
        }

        private void AddRequirement(NetActionRequirement requirement)
        {
            requirement.E_Updated += CheckRequirements;
            m_connectionRequirements.Add(requirement);
        }
        private void RemoveRequirement(NetActionRequirement requirement)
        {
            // Unsubscribes and disposes, so the removed requirement no longer triggers
            // recomputation.
            m_connectionRequirements.Remove(requirement);
            requirement.E_Updated -= CheckRequirements;
            requirement.Dispose();
        }
        private void CheckRequirements()
        {
            // Starting from zero each time makes a requirement that stopped being met lose its
            // bit. Each met requirement then ORs in its Type.
            CurrentlyMetRequirements = (NetActionRequirementType)0;

            for (int i = 0; i < m_connectionRequirements.Count; i++)
            {
                NetActionRequirement requirement = m_connectionRequirements[i];
                if (requirement.IsMet)
                {
                    CurrentlyMetRequirements |= requirement.Type;
                }
            }
            // Every monitor gets the mask even when it is unchanged. Monitors raise events only on
            // transitions, so repeats are silent.
            for (int i = 0; i < m_monitors.Count; i++)
            {
                UpdateMonitor(m_monitors[i]);
            }
        }
        private void UpdateMonitor(NetActionRequirementsMonitor monitor)
        {
            monitor.TestRequirements(CurrentlyMetRequirements);
        }
        private void Dispose()
        {
            foreach (var requirement in m_connectionRequirements)
            {
                // Unsubscribing before Dispose keeps a requirement's final events from starting a
                // recomputation.
                requirement.E_Updated -= CheckRequirements;
                requirement.Dispose();
            }
        }

        /// <summary>
        /// Base for one precondition. A subclass sets IsMet from its source and raises E_Updated
        /// when that source changes. Type is the bit it contributes to the mask.
        /// </summary>
        public abstract class NetActionRequirement : IDisposable
        {
            #region Properties

            // Events -------------------------------------------------------------------------------
            public event Action E_Updated;

            // Accessors ----------------------------------------------------------------------------
            public abstract NetActionRequirementType Type { get; }
            /// <summary>
            /// The protected setter lets subclass constructors set the starting value without
            /// raising E_Updated.
            /// </summary>
            public bool IsMet { get; protected set; }

            #endregion

            #region Methods

            // Class API ----------------------------------------------------------------------------
            protected void SetAsMet()
            {
                // Returns on no change, so E_Updated fires only on a real transition.
                if (IsMet)
                {
                    return;
                }

                IsMet = true;
                E_Updated.InvokeIfNotNull();
            }
            protected void SetAsNotMet()
            {
                if (!IsMet)
                {
                    return;
                }

                IsMet = false;
                E_Updated.InvokeIfNotNull();
            }

            public abstract void Dispose();

            // Static API (Factory) -----------------------------------------------------------------
            public static NetActionRequirement GalleriesDownloaded()
            {
                // These factories return private subclasses, so callers see only the abstract
                // type.
                return new GalleriesDownloadedRequirement();
            }
            public static NetActionRequirement LobbyConnection(NetStateManager netStateManager)
            {
                return new LobbyConnectionRequirement(netStateManager);
            }
            public static NetActionRequirement PremiumUser()
            {
                return new PremiumUserRequirement();
            }
            public static NetActionRequirement UserLoggedIn()
            {
                return new UserLoggedInRequirement();
            }
            public static NetActionRequirement SpaceIdPresent()
            {
                return new SpaceIdRequirement();
            }

            #endregion

            #region Classes
            // Classes ------------------------------------------------------------------------------
            private class GalleriesDownloadedRequirement : NetActionRequirement
            {
                public override NetActionRequirementType Type => NetActionRequirementType.GalleriesDownloaded;

				public GalleriesDownloadedRequirement()
                {
                    // Re-checking on both start and finish makes the requirement not met while
                    // loading is under way and met again once loading ends.
                    JaltaTec.Pano.ContentLoader.E_LoadingFinished += DoCheck;
                    JaltaTec.Pano.ContentLoader.E_LoadingStarted += DoCheck;

                    IsMet = !JaltaTec.Pano.ContentLoader.IsLoadingContent;
                }

                private bool m_noGalleryErrors = true;

                private void DoCheck()
                {
                    // Unlike SetAsMet and SetAsNotMet, this raises E_Updated even when IsMet did
                    // not change. As a result, every loading event triggers a recomputation.
                    IsMet = !JaltaTec.Pano.ContentLoader.IsLoadingContent;
                    E_Updated.InvokeIfNotNull();
                }

				#region IDisposable Members

				public override void Dispose()
                {
                    JaltaTec.Pano.ContentLoader.E_LoadingFinished -= DoCheck;
                    JaltaTec.Pano.ContentLoader.E_LoadingStarted -= DoCheck;
                }

                #endregion
            }
            private class LobbyConnectionRequirement : NetActionRequirement
            {
                public override NetActionRequirementType Type => NetActionRequirementType.LobbyConnection;

                public LobbyConnectionRequirement(NetStateManager netStateManager)
                {
                    // Met only while the machine's current state is InLobby. Entering a room or
                    // disconnecting clears it.
                    NetStateManager.E_StateChanged += StateChanged;
                    // Before NetStateManager has built its states, CurrentStateType is
                    // NotInitialized, so the requirement starts not met.
                    IsMet = NetStateManager.CurrentStateType == NetStateType.InLobby;
                }

                private void StateChanged(NetStateType netStateType)
                {
                    if (netStateType == NetStateType.InLobby)
                    {
                        SetAsMet();
                    }
                    else
                    {
                        SetAsNotMet();
                    }
                }

				#region IDisposable Members

				public override void Dispose()
                {
                    NetStateManager.E_StateChanged -= StateChanged;
                }

                #endregion
            }
            private class PremiumUserRequirement : NetActionRequirement
            {
                public override NetActionRequirementType Type => NetActionRequirementType.UserIsPremium;

                /// <summary>
                /// Needs both a UserInfo instance and its premium flag. No instance counts as not
                /// premium.
                /// </summary>
                private bool IsPremiumUser => UserInfo.HasInstance && UserInfo.Instance.IsPremium;

                public PremiumUserRequirement()
                {
                    IsMet = IsPremiumUser;
                    // Re-evaluated every time UserInfo raises E_Set.
                    UserInfo.E_Set += TestRequirement;
                }

                private void TestRequirement()
                {
                    if (IsPremiumUser)
                    {
                        SetAsMet();
                    }
                    else
                    {
                        SetAsNotMet();
                    }
                }

				#region IDisposable Members

				public override void Dispose()
                {
                    UserInfo.E_Set -= TestRequirement;
                }

                #endregion
            }           
            private class UserLoggedInRequirement : NetActionRequirement
            {
                public override NetActionRequirementType Type => NetActionRequirementType.UserLoggedIn;

                /// <summary>
                /// Being logged in here means only that a UserInfo instance exists.
                /// </summary>
                private bool IsUserLoggedIn => UserInfo.HasInstance;

                public UserLoggedInRequirement()
                {
                    IsMet = IsUserLoggedIn;
                    UserInfo.E_Set += TestRequirement;
                }

                private void TestRequirement()
                {
                    if (IsUserLoggedIn)
                    {
                        SetAsMet();
                    }
                    else
                    {
                        SetAsNotMet();
                    }
                }

				#region IDisposable Members

				public override void Dispose()
                {
                    UserInfo.E_Set -= TestRequirement;
                }

                #endregion
            }
            private class SpaceIdRequirement : NetActionRequirement
            {
                public override NetActionRequirementType Type => NetActionRequirementType.SpaceId;

                /// <summary>
                /// Needs a UserInfo instance whose MainOrganization.SpaceId is neither null nor
                /// empty.
                /// </summary>
                private bool UserHasSpaceId => UserInfo.HasInstance && !string.IsNullOrEmpty(UserInfo.Instance.MainOrganization.SpaceId);

                public SpaceIdRequirement()
                {
                    IsMet = UserHasSpaceId;
                    UserInfo.E_Set += TestRequirement;
                }

                private void TestRequirement()
                {
                    if (UserHasSpaceId)
                    {
                        SetAsMet();
                    }
                    else
                    {
                        SetAsNotMet();
                    }
                }

                #region IDisposable Members

                public override void Dispose()
                {
                    UserInfo.E_Set -= TestRequirement;
                }

                #endregion
            }
            #endregion
        }
    }
}
