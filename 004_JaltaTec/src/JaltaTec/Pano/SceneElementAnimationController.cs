/*
 * Wraps an Animator to drive a scene element's "Normal" and "Removal" triggers and its
 * "IsInitialized" bool. The constructor hashes the three parameter names once, so each later call
 * passes an int id instead of a string; the animator controller must define parameters with these
 * names and kinds.
 */
using UnityEngine;

namespace JaltaTec.Pano
{
    public class SceneElementAnimationController
    {
        private readonly Animator animator;

        private string normalTrigger = "Normal";
        private string removalTrigger = "Removal";
        private string initializationFlag = "IsInitialized";

        private readonly int normalTriggerHash;
        private readonly int removalTriggerHash;
        private readonly int initializationFlagHash;

        public SceneElementAnimationController(Animator animator)
        {
            this.animator = animator;

            normalTriggerHash = Animator.StringToHash(normalTrigger);
            removalTriggerHash = Animator.StringToHash(removalTrigger);
            initializationFlagHash = Animator.StringToHash(initializationFlag);
        }

        public void TriggerRemoval()
        {
            animator.SetTrigger(removalTriggerHash);
        }   

        public void TriggerNormal()
        {
            animator.SetTrigger(normalTriggerHash);
        }

        public void SetAsInitialized()
        {
            animator.SetBool(initializationFlagHash, true);
        }

        public void SetAsUninitialized()
        {
            animator.SetBool(initializationFlagHash, false);
        }
    }
}
