/*
 * Gives editor code a VR mode flag read from a ScriptableObject asset named EditorMockSettings in
 * Resources, loaded lazily on first access.
 */
using UnityEngine;

namespace JaltaTec.Editor
{
    public class EditorMockSettings : ScriptableObject
    {
        private static EditorMockSettings _instance;

        [SerializeField]
        private bool _vrModeEnabled;

        private static EditorMockSettings Instance
        {
            get
            {
                // If no asset is found, a fresh in-memory instance with the flag false is used. If
                // loading throws, _instance stays null and the next access tries again.
                if (_instance == null)
                {
                    Load();
                }

                return _instance;
            }
        }

        private static void Load()
        {
            try
            {
                var instance = UnityEngine.Resources.Load("EditorMockSettings") as EditorMockSettings;
                if (instance == null)
                {
                    _instance = CreateInstance<EditorMockSettings>();
                }
                else
                {
                    _instance = instance;
                }
            }
            catch (System.Exception)
            {

            }
        }

        public static bool VrModeEnabled => Instance._vrModeEnabled;
    }
}
