/*
 * Watches one subset of requirement bits and turns the mask pushed by NetActionRequirements into
 * transition events. TestRequirements compares the mask with the subset. It raises
 * E_RequirementsMet or E_RequirementsNotMet only when the combined result flips. The first time
 * the subset is met, E_RequirementsMetFirstTime fires before E_RequirementsMet.
 */
using System;

namespace Networking
{
    public class NetActionRequirementsMonitor : IDisposable
    {
        private readonly NetActionRequirementType m_monitoredRequirements;

        public event Action E_RequirementsMet;
        public event Action E_RequirementsNotMet;
        public event Action E_RequirementsMetFirstTime;

        public bool RequirementsMetOnce { get; protected set; } = false;
        public bool AreRequirementsMet { get; protected set; } = false;

        public NetActionRequirementsMonitor(NetActionRequirementType monitoredRequirements, Action e_requirementsMet = null, Action e_requirementsNotMet = null, Action e_requirementsMetFirstTime = null)
        {
            m_monitoredRequirements = monitoredRequirements;
            // Null handlers are accepted, because += null leaves the event unchanged.
            E_RequirementsMet += e_requirementsMet;
            E_RequirementsNotMet += e_requirementsNotMet;
            E_RequirementsMetFirstTime += e_requirementsMetFirstTime;
        }
        public void TestRequirements(NetActionRequirementType metRequirements)
        {
            // Every monitored bit must be present. Example: with monitored 0110, met 0111 gives
            // AND 0110, which is met. Met 0011 gives AND 0010, which is not met. A monitored mask
            // of zero is always met.
            var allRequirementsMet = (m_monitoredRequirements & metRequirements) == m_monitoredRequirements;

            // When the result equals the stored state, nothing is raised.
            if (allRequirementsMet && !AreRequirementsMet)
            {
                FlagRequirementsMet();
            }
            else if (!allRequirementsMet && AreRequirementsMet)
            {
                FlagRequirementsNotMet();
            }
        }
        private void FlagRequirementsMet()
        {
            AreRequirementsMet = true;

            // Nothing in this class clears RequirementsMetOnce, so the first-time event fires at
            // most once per monitor.
            if (!RequirementsMetOnce)
            {
                RequirementsMetOnce = true;
                E_RequirementsMetFirstTime.InvokeIfNotNull();
            }

            E_RequirementsMet.InvokeIfNotNull();
        }
        private void FlagRequirementsNotMet()
        {
            AreRequirementsMet = false;
            E_RequirementsNotMet.InvokeIfNotNull();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Clear delegates to help garbage collector
            E_RequirementsMet = null;
            E_RequirementsMetFirstTime = null;
            E_RequirementsNotMet = null;
        }
        #endregion
    }
}
