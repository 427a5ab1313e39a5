/*
 * Gives one ImageTimedFader a lazily found or created static instance of its own. The first Awake
 * claims the instance and runs one-time setup, which may deactivate the object or the script. The
 * Instance getter instead finds or creates a component and calls only InitializeInstance.
 */
using UnityEngine;

namespace JaltaTec.UI
{
    /// <summary>
    /// Image fader with its own singleton access. Isn't a MonoSingleton object.
    /// </summary>
    public class ExitFader : ImageTimedFader
    {
        public bool EnableGameObjectOnAwake = true;
        public bool EnableScriptOnAwake = true;

        private bool isInitialized;
        protected static ExitFader _instance;

        public static ExitFader Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as missing, so a
                // new lookup happens.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ExitFader>();
                    if (_instance == null)
                    {
                        GameObject singletonObject = new GameObject(typeof(ExitFader).Name);
                        _instance = singletonObject.AddComponent<ExitFader>();
                    }
                    _instance.InitializeInstance();
                }
                return _instance;
            }
        }


        protected virtual void InitializeInstance() { }


        protected override void Awake()
        {
            base.Awake();

            if (_instance == null)
            {
                _instance = this;
                InitializeSingleton();
            }
        }

        protected void InitializeSingleton()
        {
            if (isInitialized)
            {
                return;
            }

            // Set first so the setup steps below run at most once per component.
            isInitialized = true;

            InitializeInstance();
            SetActivationStates();
        }

        private void SetActivationStates()
        {
            if (!EnableGameObjectOnAwake)
            {
                gameObject.SetActive(false);
            }
            if (!EnableScriptOnAwake)
            {
                enabled = false;
            }
        }
    }
}
