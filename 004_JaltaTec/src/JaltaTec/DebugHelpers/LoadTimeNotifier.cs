/*
 * Measures how long a panorama takes to become viewable, from ContentManager's selection event to
 * its ready-to-view event, and shows the elapsed unscaled seconds as a toast.
 */
using JaltaTec.InputManagement;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec.DebugHelpers
{
    public static class LoadTimeNotifier
    {
        private static float _startTime;
        private static bool _enabledNotifications;

        public static void EnableNotifications()
        {
            // Requires a ContentManager instance. The flag keeps the handlers from being
            // subscribed twice or removed twice.
            if (_enabledNotifications || !ContentManager.HasInstance)
            {
                return;
            }

            _enabledNotifications = true;

            ContentManager.E_PanoSelected += StartMeasurement;
            ContentManager.E_ReadyToViewNewPano += FinishMeasurement;
            
        }

        public static void DisableNotifications()
        {
            if (!_enabledNotifications || !ContentManager.HasInstance)
            {
                return;
            }
            _enabledNotifications = false;
            ContentManager.E_PanoSelected -= StartMeasurement;
            ContentManager.E_ReadyToViewNewPano -= FinishMeasurement;
        }

        private static void StartMeasurement(PanoramicContent panoramicContent)
        {

            // Unscaled time keeps the measurement independent of Time.timeScale.
            _startTime = Time.unscaledTime;
        }

        private static void FinishMeasurement(PanoramicContent panoramicContent)
        {
            // _startTime starts at 0, so a ready event that arrives before any selection reports
            // the seconds since startup.
            GlobalToastPoster.Post("Pano loading time: " + (Time.unscaledTime - _startTime));
        }
    }
}
