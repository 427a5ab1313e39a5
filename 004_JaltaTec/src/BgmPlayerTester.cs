/*
 * IMGUI harness for BgmPlayer and the AudioSource on the same GameObject. Four buttons each pass
 * one inspector list to PrepareForBgmsPlaylist, another calls Play, and a label turns green while
 * the source plays. The empty list ends with no next playlist, so Play then uses the default clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class BgmPlayerTester : MonoBehaviour
{
    public List<Bgm> BGMs;
    public List<Bgm> NdBgms;
    public List<Bgm> OtherBgms;
    public List<Bgm> Empty;

    BgmPlayer m_player;
    AudioSource m_audio;

    void Awake()
    {
        // Fullscreen at 512x288.
        Screen.SetResolution(512, 288, true);

        m_player = GetComponent<BgmPlayer>();
        m_audio = GetComponent<AudioSource>();
    }

    void OnGUI()
    {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("1"))
        {
            m_player.PrepareForBgmsPlaylist(BGMs);
        }
        if (GUILayout.Button("2"))
        {
            m_player.PrepareForBgmsPlaylist(NdBgms);
        }
        if (GUILayout.Button("3"))
        {
            m_player.PrepareForBgmsPlaylist(OtherBgms);
        }
        if (GUILayout.Button("E"))
        {
            m_player.PrepareForBgmsPlaylist(Empty);
        }
        GUILayout.EndHorizontal();

        if (GUILayout.Button("Play preloaded"))
        {
            m_player.Play();
        }

        Color initialColor = GUI.color;
        GUI.color = m_audio.isPlaying ? Color.green : Color.red;
        GUILayout.Label("IS PLAYING");
        GUI.color = initialColor;
    }
}
