using UnityEngine;

namespace Valve.VR
{
    /// <summary>
    /// Typed view of the "/actions/theViewer" set. Each property returns the matching static from
    /// SteamVR_Actions, so it yields nothing usable until SteamVR_Actions.PreInitialize has created
    /// the actions.
    /// </summary>
    public class SteamVR_Input_ActionSet_theViewer : SteamVR_ActionSet
    {
        /// <summary>
        /// Properties are virtual, so a subclass can return different actions.
        /// </summary>
        public virtual SteamVR_Action_Boolean Click { get { return SteamVR_Actions.theViewer_Click; } }

        public virtual SteamVR_Action_Boolean Back { get { return SteamVR_Actions.theViewer_Back; } }

        public virtual SteamVR_Action_Boolean Menu { get { return SteamVR_Actions.theViewer_Menu; } }

        public virtual SteamVR_Action_Boolean JoystickPress { get { return SteamVR_Actions.theViewer_JoystickPress; } }

        public virtual SteamVR_Action_Vector2 JoystickMove { get { return SteamVR_Actions.theViewer_JoystickMove; } }

        public virtual SteamVR_Action_Boolean Grab { get { return SteamVR_Actions.theViewer_Grab; } }

        public virtual SteamVR_Action_Pose Pose { get { return SteamVR_Actions.theViewer_Pose; } }

        public virtual SteamVR_Action_Skeleton HandSkeletonLeft { get { return SteamVR_Actions.theViewer_HandSkeletonLeft; } }

        public virtual SteamVR_Action_Skeleton HandSkeletonRight { get { return SteamVR_Actions.theViewer_HandSkeletonRight; } }

        public virtual SteamVR_Action_Boolean HeadsetOnHead { get { return SteamVR_Actions.theViewer_HeadsetOnHead; } }

        public virtual SteamVR_Action_Boolean JoystickTouch { get { return SteamVR_Actions.theViewer_JoystickTouch; } }
    }
}
