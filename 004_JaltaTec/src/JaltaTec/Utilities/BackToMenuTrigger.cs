/*
 * Starts an exit fade once the Activate input has been held longer than HoldTimeToReturn. Start
 * subscribes to that input through StateManager. Each event with a hold time above the threshold
 * tries to start the fade, and isLoadingScene lets only the first one through. ReturnToMenu loads
 * the scene at MenuSceneIndex by build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using JaltaTec.UI;

namespace JaltaTec.Utilities
{
    public class BackToMenuTrigger : MonoBehaviour {

        [Range(0, 100)]
        [Tooltip("Index of scene to which we will return after holding trigger")]
        public int MenuSceneIndex = 1;

        [Range(0.5f, 5f)]
        [Tooltip("How long do we have to hold trigger in order to activate scene change")]
        public float HoldTimeToReturn = 2.0f;

        // this is to fix calling method multiple times
        private bool isLoadingScene = false;
        public ImageTimedFader ExitFade;

        public void ReturnToMenu()
        {
            SceneManager.LoadScene(MenuSceneIndex);
        }
        
        void Start()
        {
            // CountDownInputHoldTime subscribes to the "activate" input event
            StateManager.Instance.SubscribeToStateInputEvent<InputEventArgs>
                (InputType.Activate, (InputEventArgs args) => CountDownInputHoldTime(args.HoldTime), new string[] { "Default" });
        }
        
        void CountDownInputHoldTime(float time)
        {
            // Events whose HoldTime is at or below the threshold are ignored, so with the default
            // threshold a hold time of exactly 2.0 does nothing.
            if (isLoadingScene == false && time > HoldTimeToReturn)
            {
                StartFadeToBlack();
            }
        }

        void StartFadeToBlack()
        {
            if (isLoadingScene == true)
            {
                return;
            }

            isLoadingScene = true;
            ExitFade.Activate();
        }
    }
}
