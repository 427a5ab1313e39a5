/*
 * Shows a video spot as an image that previews the first frame and plays the clip in place.
 * Configure binds the spot, hooks player events and opens the file without autoplay; the spot
 * counts as prepared only once the first frame is ready, and play requests before that are
 * ignored. Hover, click and an externally driven highlight (SEHighlight) start and stop playback
 * and drive the animator, with the presenter broadcasting hover events. A click locks pointer
 * events for a quarter second and then reconciles the state with where the pointer is.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine.EventSystems;
using JaltaTec;
using JaltaTec.Pano;
using Debug = UnityEngine.Debug;

public class VideoSpotView : SceneElementView<VideoSpot, VideoSpotView>
{
    private VideoSpot Spot
    {
        get { return sceneElement; }
        set { sceneElement = value; }
    }
    [SerializeField]
    private VideoData Video;
    public MediaPlayer Player;
            
    private Action _onPreparedVideoSpot;
    private bool _prepared;
    private Texture PreparedFrame { get { return Player.TextureProducer.GetTexture(); } }
    protected readonly int _shaderPrimaryTexturePropId = Shader.PropertyToID("_MainTex");
    public Image _image;
    public bool IsPlaying;
    public bool _lockPointerEvents;
    private bool PointerOnSpot;

    [SerializeField] 
    private Image spotImage;

    private bool SEhighlight;
    public string SpotId => Spot.Id;
    
    public CanvasGroup ImageCanvasGroup;
    public BoxCollider videoBoxCollider;
    public GraphicRaycaster graphicRaycaster;
    public bool IsOverVideo;
    
    
    public void Configure(VideoSpot spot)
    {
        Spot = spot;
        Player.Loop = Spot.Loop;
        Player.TextureWrapMode = TextureWrapMode.Repeat;
        
        animationController.SetAsInitialized();
        animator.SetTrigger("Normal");
        SetTransform();

        _image.rectTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        Video = spot._videoData;
        _prepared = false;

        
        Player.Events.AddListener(OnPlayerEvent);

        PrepareNewVideoSpot();
        // A texture scale of (1, -1) flips the video vertically on the image material.
        _image.material.SetTextureScale(_shaderPrimaryTexturePropId, new Vector2(1f, -1f));
        Sprite videoSpotIcon = CustomContentManager.VideoSpot;
        if (!videoSpotIcon.IsNull())
        {
            spotImage.sprite = videoSpotIcon;
        }
    }
    
    public void Update()
    {
        // Each frame the player's current texture, when available, is turned into a new sprite for
        // the image.
        if(!PreparedFrame.IsNull())
        {
                _image.sprite = ((Texture2D)PreparedFrame).GetSprite();
        }
    }

    private void OnDisabled()
    {
        // Clears an external highlight before raising the disabled callback.
        if (SEhighlight)
        {
            SEHighlight(false);
        }
        e_onDisabled.InvokeIfNotNull(this);
    }

    public void PrepareNewVideoSpot()
    {
        // Once the first frame is ready the media is not reopened.
        if(_prepared)
        {
            return;
        }

        Player.OpenMedia(MediaPathType.AbsolutePathOrURL, Video.FilePath, autoPlay:false);
    }

    private void OnPlayerEvent(MediaPlayer player, MediaPlayerEvent.EventType evtType, ErrorCode errCode)
    {
        // Check if an error occurred
        if (errCode == ErrorCode.None)
        {
            if(evtType == MediaPlayerEvent.EventType.ReadyToPlay)
            {
                // Ready-to-play starts and immediately stops the player; the prepared flag is set
                // by the first-frame event instead.
                player.Play();
                player.Stop();
            }
            else if(evtType == MediaPlayerEvent.EventType.FirstFrameReady)
            {
                
                _prepared = true;
                // Any pending prepared callback runs once and is cleared before the first frame is
                // shown.
                _onPreparedVideoSpot.InvokeAndClear(ref _onPreparedVideoSpot);
                    _image.sprite = ((Texture2D)PreparedFrame).GetSprite();
            }
            else if (evtType == MediaPlayerEvent.EventType.FinishedPlaying)
            {
                IsPlaying = false;
            }
            
        }
    }

    private void DelayedUnlockPointerExitEnter_Callback() 
    {
        // Runs 0.25 s after Click; if the pointer left during the lock, it applies the hide and
        // stop that OnPointerExit skipped.
        _lockPointerEvents = false;

        // on Click the OnMouseExit is not called
        if (!PointerOnSpot)
        {
            animator.SetBool("PointerOnImage", false);
            animator.SetTrigger("Hide");
            StopVideoSpot();
        }
    }

    public void BeforeDisable()
    {
        // Stops and closes only when playing; a paused or stopped player keeps its media open.
        if (Player.Control.IsPlaying())
        {
            Player.Control.Stop();
            Player.Control.CloseMedia();
        }
    }
    
    public void PlayVideoSpot()
    {
        if (!_prepared) 
            return;

        // If the video reach to the end, Rewind to the 0 position
        if(Player.Control.IsFinished())
        {
            Player.Control.SeekFast(0);
        }

        Player.Play();
        IsPlaying = true;
    }

    public void Click()
    {
        // A click clears the external highlight flag, so the next pointer exit is no longer
        // suppressed by it.
        SEhighlight = false;
        _lockPointerEvents = true;
        // The callback is found by name, so renaming DelayedUnlockPointerExitEnter_Callback breaks
        // the unlock.
        Invoke("DelayedUnlockPointerExitEnter_Callback", 0.25f);
        if (IsPlaying)
        {
            StopVideoSpot();
        }
        else PlayVideoSpot();
    }

    public void StopVideoSpot()
    {
        Player.Stop();
        IsPlaying = false;
    }

    public void OnDestroy()
    {
        Player.Stop();
        Player.CloseMedia();
    }
    
    public override void OnPointerEnter(PointerEventData eventData)
    {
        PointerOnSpot = true;
        // Moves the parent to the end of its siblings so it draws above other UI under the same
        // parent, even while events are locked.
        transform.parent.SetAsLastSibling();
        
        if (_lockPointerEvents)
            return;

        if (Networking.SessionControllerBase.IsPresenter())
        {
            var data = new ExitGames.Client.Photon.Hashtable
            {
                { NetClient.DataKeys.SpotType, (int) NetClient.SpotType.VideoSpot},
                { NetClient.DataKeys.Id, Spot.Id }
            };

            NetClient.RaiseEvent(NetClient.Event.SpotHoverIn, data);
        }
        animator.SetBool("PointerOnImage", true);
        animator.SetTrigger("Highlighted");

        // Autoplay spots start on hover if not already playing.
        if (Spot.Autoplay)
        {
            if(!IsPlaying)
                PlayVideoSpot();
        }
    
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // While an external highlight is on or the pointer is over the video, exit is ignored
        // entirely, leaving PointerOnSpot true.
        if (SEhighlight || IsOverVideo)
            return;
        
        PointerOnSpot = false;
        // During the click lock only PointerOnSpot is updated; the delayed callback then hides and
        // stops.
        if (_lockPointerEvents)
            return;

        if (Networking.SessionControllerBase.IsPresenter())
        {
            var data = new ExitGames.Client.Photon.Hashtable
            {
                { NetClient.DataKeys.SpotType, (int) NetClient.SpotType.VideoSpot},
                { NetClient.DataKeys.Id, Spot.Id }
            };

            NetClient.RaiseEvent(NetClient.Event.SpotHoverOut, data);
        }

        animator.SetBool("PointerOnImage", false);
        animator.SetTrigger("Hide");
        StopVideoSpot();
    }

    /// <summary>
    /// Mirrors pointer enter and exit without network events or the click lock; false always hides
    /// and stops playback.
    /// </summary>
    public void SEHighlight(bool hover)
    {
        if (hover)
        {
            SEhighlight = true;
            
            animator.SetBool("PointerOnImage", true);
            animator.SetTrigger("Highlighted");

            if (Spot.Autoplay)
            {
                if(!IsPlaying)
                    PlayVideoSpot();
            }
        }
        else
        {
            SEhighlight = false;
            
            animator.SetBool("PointerOnImage", false);
            animator.SetTrigger("Hide");
            StopVideoSpot();
        }
    }
}
