/*
 * Plays animation video spots with two AVPro media players used as a double buffer. A new clip is
 * opened on the standby player while the active one keeps playing, and a swap makes the prepared
 * player active. Both players report to one event handler. That handler marks the clip as prepared
 * and runs the queued callbacks when its first frame is ready or when any error arrives.
 */
using RenderHeads.Media.AVProVideo;
using System;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.Pano
{
    public class AnimationVideoSpotPlayer : MonoSingleton<AnimationVideoSpotPlayer>
    {
        [SerializeField] private MediaPlayer _mediaPlayer1;
        [SerializeField] private MediaPlayer _mediaPlayer2;

        /// <summary>
        /// False makes _mediaPlayer1 active and _mediaPlayer2 standby, and true swaps the roles.
        /// Only PlayPreparedVideoSpot flips it.
        /// </summary>
        private bool _playerSelector;
        
        public MediaPlayer ActivePlayer => _playerSelector ? _mediaPlayer2 : _mediaPlayer1;
        public MediaPlayer StandbyPlayer => _playerSelector ? _mediaPlayer1 : _mediaPlayer2;

        [SerializeField] private TestOverlay _overlay1;
        [SerializeField] private TestOverlay _overlay2;

        public Texture PreparedFrame => ActivePlayer.TextureProducer.GetTexture(0);
        
        /// <summary>
        /// Set by OnPlayerEvent and cleared by PlayPreparedVideoSpot. While it is true,
        /// PrepareNewVideoSpot returns at once and its callback is not registered.
        /// </summary>
        private bool _prepared;

        protected override void InitializeInstance()
        {
            base.InitializeInstance();

            _mediaPlayer1.Events.AddListener(OnPlayerEvent);
            _mediaPlayer2.Events.AddListener(OnPlayerEvent);
        }

        public void PlayPreparedVideoSpot()
        {
            if (!_prepared)
                return;

            _prepared = false;

            ActivePlayer.Stop();
            ActivePlayer.CloseMedia();

            // After the flip, the former standby player, which holds the prepared clip, becomes
            // active.
            _playerSelector = !_playerSelector;

            ActivePlayer.Play();
        }

        private Action _onPreparedVideoSpot;

        public void PrepareNewVideoSpot(AnimationVideoSpot spot, Action onPrepared)
        {
            if (_prepared)
                return;

            StandbyPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, spot.Video.FilePath, false);
            // Callbacks accumulate until the next FirstFrameReady or error event invokes and
            // clears them.
            _onPreparedVideoSpot += onPrepared;
        }

        private void OnPlayerEvent(MediaPlayer player, MediaPlayerEvent.EventType evtType, ErrorCode errCode)
        {
            if (errCode == ErrorCode.None)
            {
                if (evtType == MediaPlayerEvent.EventType.ReadyToPlay)
                {
                    // The clip was opened with autoplay off. Here it is started and stopped at
                    // once, and it is played later by PlayPreparedVideoSpot.
                    player.Play();
                    player.Stop();
                }
                else if (evtType == MediaPlayerEvent.EventType.FinishedPlaying)
                {
                    player.Rewind(false);
                }
                else if (evtType == MediaPlayerEvent.EventType.FirstFrameReady)
                {
                    _prepared = true;
                    _onPreparedVideoSpot.InvokeAndClear(ref _onPreparedVideoSpot);
                }
            }
            else
            {
                // An error on either player releases the waiting callbacks as if preparation had
                // finished, so a caller waiting on PrepareNewVideoSpot still gets its callback.
                // Nothing runs if a clip is already prepared.
                if(!_prepared)
                {
                    _prepared = true;
                    
                    _onPreparedVideoSpot.InvokeAndClear(ref _onPreparedVideoSpot);
                }
            }
        }

        public void DisposePlayers()
        {
            ActivePlayer.Stop();
            ActivePlayer.CloseMedia();

            StandbyPlayer.Stop();
            StandbyPlayer.CloseMedia();

            _overlay1.StopAnimation();
            _overlay2.StopAnimation();
        }
    }
}
