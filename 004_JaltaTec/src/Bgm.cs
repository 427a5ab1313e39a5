/*
 * Holds one background music track: serialized playback settings plus a runtime AudioClip and Id
 * that are not serialized. A track can be built from a RemoteBgm with an already resolved local
 * file path, and BaseComparer treats two tracks as equal when a combined hash of their settings
 * matches.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using JaltaTec.Pano;

[Serializable]
public class Bgm
{
    [SerializeField] string m_name;
    [SerializeField] string m_filePath;
    [SerializeField] FileSource m_fileSource;
    [SerializeField] float m_volume;
    [SerializeField] float m_fadeDuration;
    [SerializeField] int m_loopCount;
    [SerializeField] bool m_playEarly;

    /// <summary>
    /// Private and not marked SerializeField, so Unity does not serialize the clip; JsonIgnore on
    /// Clip keeps it out of JSON too.
    /// </summary>
    AudioClip m_clip;
    [NonSerialized] public string Id;


    [JsonIgnore]
    public AudioClip Clip { get { return m_clip; } set { m_clip = value; } }
    public string Name { get { return m_name; } set { m_name = value; } }
    public string FilePath { get { return m_filePath; } set { m_filePath = value; } }
    public FileSource FileSource { get { return m_fileSource; } set { m_fileSource = value; } }
    public float Volume { get { return m_volume; } set { m_volume = value; } }
    public float FadeDuration { get { return m_fadeDuration; } set { m_fadeDuration = value; } }
    public int LoopCount { get { return m_loopCount; } set { m_loopCount = value; } }
    public bool PlayEarly { get { return m_playEarly; } set { m_playEarly = value; } }

    public Bgm()
    {
    }

    /// <summary>
    /// FileSource is not copied from the remote track, so it keeps its default enum value unless
    /// set afterwards.
    /// </summary>
    public Bgm(RemoteBgm remoteBgm, string filePath)
    {
        Id = remoteBgm.Id;
        m_filePath = filePath;
        m_name = remoteBgm.Name;
        m_volume = remoteBgm.Volume;
        m_fadeDuration = remoteBgm.FadeDuration;
        m_loopCount = remoteBgm.LoopCount;
        m_playEarly = remoteBgm.PlayEarly;

    }

    public override string ToString()
    {
        return $"BGM: {Name}";
    }

    public class BaseComparer : IEqualityComparer<Bgm>
    {
        public bool Equals(Bgm x, Bgm y)
        {
            // Equality is decided by hash alone; PlayEarly, Id and Clip are not part of the hash,
            // so tracks differing only in those compare equal.
            return GetHashCode(x) == GetHashCode(y);
        }

        public int GetHashCode(Bgm obj)
        {
            unchecked
            {
                // unchecked lets the multiply-by-23 accumulation wrap on overflow instead of
                // throwing; a null Name or FilePath throws NullReferenceException here.
                var result = 17 * 23 + obj.Name.GetHashCode();
                result = result * 23 + obj.FilePath.GetHashCode();
                result = result * 23 + obj.FileSource.GetHashCode();
                result = result * 23 + obj.Volume.GetHashCode();
                result = result * 23 + obj.FadeDuration.GetHashCode();
                return result * 23 + obj.LoopCount.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Shared comparer instance so callers don't allocate one per comparison.
    /// </summary>
    public static BaseComparer BaseComparer_ = new BaseComparer();
}
