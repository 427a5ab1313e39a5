namespace Valve.VR
{
    using UnityEngine;


    /// <summary>
    /// Static registry for the theViewer actions. Private fields hold the instances built during
    /// pre-initialization, and public properties hand out GetCopy results of them.
    /// </summary>
    public class SteamVR_Actions
    {
        private static SteamVR_Action_Boolean p_theViewer_Click;

        private static SteamVR_Action_Boolean p_theViewer_Back;

        private static SteamVR_Action_Boolean p_theViewer_Menu;

        private static SteamVR_Action_Boolean p_theViewer_JoystickPress;

        private static SteamVR_Action_Vector2 p_theViewer_JoystickMove;

        private static SteamVR_Action_Boolean p_theViewer_Grab;

        private static SteamVR_Action_Pose p_theViewer_Pose;

        private static SteamVR_Action_Skeleton p_theViewer_HandSkeletonLeft;

        private static SteamVR_Action_Skeleton p_theViewer_HandSkeletonRight;

        private static SteamVR_Action_Boolean p_theViewer_HeadsetOnHead;

        private static SteamVR_Action_Boolean p_theViewer_JoystickTouch;

        private static SteamVR_Input_ActionSet_theViewer p_theViewer;

        public static SteamVR_Action_Boolean theViewer_Click
        {
            get { return p_theViewer_Click.GetCopy<SteamVR_Action_Boolean>(); }
        }

        public static SteamVR_Action_Boolean theViewer_Back
        {
            get { return p_theViewer_Back.GetCopy<SteamVR_Action_Boolean>(); }
        }

        public static SteamVR_Action_Boolean theViewer_Menu
        {
            get { return p_theViewer_Menu.GetCopy<SteamVR_Action_Boolean>(); }
        }

        public static SteamVR_Action_Boolean theViewer_JoystickPress
        {
            get { return p_theViewer_JoystickPress.GetCopy<SteamVR_Action_Boolean>(); }
        }

        public static SteamVR_Action_Vector2 theViewer_JoystickMove
        {
            get { return p_theViewer_JoystickMove.GetCopy<SteamVR_Action_Vector2>(); }
        }

        public static SteamVR_Action_Boolean theViewer_Grab
        {
            get { return p_theViewer_Grab.GetCopy<SteamVR_Action_Boolean>(); }
        }

        public static SteamVR_Action_Pose theViewer_Pose
        {
            get { return p_theViewer_Pose.GetCopy<SteamVR_Action_Pose>(); }
        }

        public static SteamVR_Action_Skeleton theViewer_HandSkeletonLeft
        {
            get { return p_theViewer_HandSkeletonLeft.GetCopy<SteamVR_Action_Skeleton>(); }
        }

        public static SteamVR_Action_Skeleton theViewer_HandSkeletonRight
        {
            get { return p_theViewer_HandSkeletonRight.GetCopy<SteamVR_Action_Skeleton>(); }
        }

        public static SteamVR_Action_Boolean theViewer_HeadsetOnHead
        {
            get { return p_theViewer_HeadsetOnHead.GetCopy<SteamVR_Action_Boolean>(); }
        }

        public static SteamVR_Action_Boolean theViewer_JoystickTouch
        {
            get { return p_theViewer_JoystickTouch.GetCopy<SteamVR_Action_Boolean>(); }
        }

        /// <summary>
        /// Every array reads through the public properties, so PreInitActions must have run first.
        /// Otherwise the getters call GetCopy on null fields. Each action sits in the general list,
        /// in the list for its own type, and, being an input, in actionsIn.
        /// </summary>
        private static void InitializeActionArrays()
        {
            // Eleven actions in total. This list and actionsIn must stay in step when an action is
            // added or removed.
            SteamVR_Input.actions = new SteamVR_Action[] {
                theViewer_Click,
                theViewer_Back,
                theViewer_Menu,
                theViewer_JoystickPress,
                theViewer_JoystickMove,
                theViewer_Grab,
                theViewer_Pose,
                theViewer_HandSkeletonLeft,
                theViewer_HandSkeletonRight,
                theViewer_HeadsetOnHead,
                theViewer_JoystickTouch};

            SteamVR_Input.actionsIn = new ISteamVR_Action_In[] {
                theViewer_Click,
                theViewer_Back,
                theViewer_Menu,
                theViewer_JoystickPress,
                theViewer_JoystickMove,
                theViewer_Grab,
                theViewer_Pose,
                theViewer_HandSkeletonLeft,
                theViewer_HandSkeletonRight,
                theViewer_HeadsetOnHead,
                theViewer_JoystickTouch};
            // No outputs, vibration, single or Vector3 actions are defined. These lists are still
            // given empty arrays rather than left null.
            SteamVR_Input.actionsOut = new ISteamVR_Action_Out[] {
                };
            SteamVR_Input.actionsVibration = new SteamVR_Action_Vibration[] {
                };
            SteamVR_Input.actionsPose = new SteamVR_Action_Pose[] {
                theViewer_Pose};
            SteamVR_Input.actionsBoolean = new SteamVR_Action_Boolean[] {
                theViewer_Click,
                theViewer_Back,
                theViewer_Menu,
                theViewer_JoystickPress,
                theViewer_Grab,
                theViewer_HeadsetOnHead,
                theViewer_JoystickTouch};
            SteamVR_Input.actionsSingle = new SteamVR_Action_Single[] {
                };
            SteamVR_Input.actionsVector2 = new SteamVR_Action_Vector2[] {
                theViewer_JoystickMove};
            SteamVR_Input.actionsVector3 = new SteamVR_Action_Vector3[] {
                };
            SteamVR_Input.actionsSkeleton = new SteamVR_Action_Skeleton[] {
                theViewer_HandSkeletonLeft,
                theViewer_HandSkeletonRight};
            // This is actionsIn without Pose and the two skeletons, so it holds eight of the
            // eleven actions. A new input that is neither a pose nor a skeleton belongs here as
            // well.
            SteamVR_Input.actionsNonPoseNonSkeletonIn = new ISteamVR_Action_In[] {
                theViewer_Click,
                theViewer_Back,
                theViewer_Menu,
                theViewer_JoystickPress,
                theViewer_JoystickMove,
                theViewer_Grab,
                theViewer_HeadsetOnHead,
                theViewer_JoystickTouch};
        }

        /// <summary>
        /// The paths must match the action names in the action manifest, written as
        /// "/actions/&lt;set&gt;/in/&lt;name&gt;". The generic type must also match the action's
        /// declared kind.
        /// </summary>
        private static void PreInitActions()
        {
            p_theViewer_Click = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/Click");
            p_theViewer_Back = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/Back");
            p_theViewer_Menu = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/Menu");
            p_theViewer_JoystickPress = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/JoystickPress");
            p_theViewer_JoystickMove = (SteamVR_Action_Vector2)SteamVR_Action.Create<SteamVR_Action_Vector2>("/actions/theViewer/in/JoystickMove");
            p_theViewer_Grab = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/Grab");
            p_theViewer_Pose = (SteamVR_Action_Pose)SteamVR_Action.Create<SteamVR_Action_Pose>("/actions/theViewer/in/Pose");
            p_theViewer_HandSkeletonLeft = (SteamVR_Action_Skeleton)SteamVR_Action.Create<SteamVR_Action_Skeleton>("/actions/theViewer/in/HandSkeletonLeft");
            p_theViewer_HandSkeletonRight = (SteamVR_Action_Skeleton)SteamVR_Action.Create<SteamVR_Action_Skeleton>("/actions/theViewer/in/HandSkeletonRight");
            p_theViewer_HeadsetOnHead = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/HeadsetOnHead");
            p_theViewer_JoystickTouch = (SteamVR_Action_Boolean)SteamVR_Action.Create<SteamVR_Action_Boolean>("/actions/theViewer/in/JoystickTouch");
        }

        /// <summary>
        /// Only valid after StartPreInitActionSets has assigned p_theViewer.
        /// </summary>
        public static SteamVR_Input_ActionSet_theViewer theViewer
        {
            get { return p_theViewer.GetCopy<SteamVR_Input_ActionSet_theViewer>(); }
        }

        /// <summary>
        /// Only one action set is registered. actionSets is filled through the copying getter, not
        /// from p_theViewer directly.
        /// </summary>
        private static void StartPreInitActionSets()
        {
            p_theViewer = SteamVR_ActionSet.Create<SteamVR_Input_ActionSet_theViewer>("/actions/theViewer");
            SteamVR_Input.actionSets = new SteamVR_ActionSet[] {
                theViewer};
        }

        /// <summary>
        /// The order matters. The action set must exist before the set dictionaries are built, and
        /// the actions must be created before the lookup arrays and action dictionaries are filled.
        /// Finishing the sets comes last, once both sets and actions are registered.
        /// </summary>
        public static void PreInitialize()
        {
            StartPreInitActionSets();
            SteamVR_Input.PreinitializeActionSetDictionaries();
            PreInitActions();
            InitializeActionArrays();
            SteamVR_Input.PreinitializeActionDictionaries();
            SteamVR_Input.PreinitializeFinishActionSets();
        }
    }
}
