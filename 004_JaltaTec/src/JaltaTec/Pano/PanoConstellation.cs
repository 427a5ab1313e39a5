/*
 * Links one panorama's warps and transparent spots to the panoramic objects they point at,
 * matching each item's DestinationId against panoramic Ids. Setup resolves links for a batch of
 * panoramics, and UpdateOnPanoAdded and UpdateOnPanoRemoved keep warp links and the
 * ConnectedPanoramics list current as single panoramics come and go, raising E_OnUpdated when a
 * warp changed. Through IList<Warp> the warps are exposed for reading; every mutating member
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
    public class PanoConstellation : IList<Warp>
    {
        #region Generic Events
        public event Action E_OnUpdated;
        #endregion

        #region Properties

        public List<Warp> Warps { get => m_warps; private set => m_warps = value; }
        /// <summary>
        /// Panoramics that at least one warp points at; spots add nothing to it.
        /// </summary>
        public List<PanoramicContent> ConnectedPanoramics { get => m_connectedPanoramics; private set => m_connectedPanoramics = value; }

        public List<TransparentSpot> TransparentSpots { get => m_transparentSpots; private set => m_transparentSpots = value; }
        public List<DepthmapTransparentSpot> DepthmapTransparentSpots { get => m_depthtransparentSpots; private set => m_depthtransparentSpots = value; }
        public List<TransparentPublicSpot> TransparentPublicSpots { get => m_transparentPublicSpots; private set => m_transparentPublicSpots = value; }
        #endregion

        private List<Warp> m_warps = new List<Warp>();
        private List<TransparentSpot> m_transparentSpots = new List<TransparentSpot>();
        private List<DepthmapTransparentSpot> m_depthtransparentSpots = new List<DepthmapTransparentSpot>();
        private List<TransparentPublicSpot> m_transparentPublicSpots = new List<TransparentPublicSpot>();
        /// <summary>
        /// Starts empty and is not set by the constructor.
        /// </summary>
        private List<PanoramicContent> m_connectedPanoramics = new List<PanoramicContent>();

        #region Constructors
        public PanoConstellation(List<Warp> warps, List<TransparentSpot> transparentSpots, List<DepthmapTransparentSpot> depthmapTransparentSpots, List<TransparentPublicSpot> transparentPublicSpots)
        {
            // Null lists become empty ones, so the loops below never meet null.
            Warps = warps ?? new List<Warp>();
            TransparentSpots = transparentSpots ?? new List<TransparentSpot>();
            DepthmapTransparentSpots = depthmapTransparentSpots ?? new List<DepthmapTransparentSpot>();
            TransparentPublicSpots = transparentPublicSpots ?? new List<TransparentPublicSpot>();
        }
        #endregion

        /// <summary>
        /// For each panoramic, every warp and spot whose DestinationId equals its Id gets a
        /// reference to it. Items without a match keep whatever destination they held before, and
        /// no event is raised.
        /// </summary>
        public void Setup(IEnumerable<PanoramicContent> panoramics)
        {
            using (IEnumerator<PanoramicContent> panoEnumerator = panoramics.GetEnumerator())
            {
                while (panoEnumerator.MoveNext())
                {
                    PanoramicContent panoramic = panoEnumerator.Current;

                    for (int i = 0; i < Warps.Count; i++)
                    {
                        Warp warp = m_warps[i];

                        if (panoramic.Id == warp.DestinationId)
                        {
                            // Connected entries stay unique by Id: a first match adds the
                            // panoramic, a later one with the same Id replaces the stored instance
                            // in place. Running Setup again with freshly loaded panos thus swaps
                            // each stored pano for its new instance without growing the list.
                            if (!ConnectedPanoramics.Exists(p => p.Id == panoramic.Id))
                            {
                                m_connectedPanoramics.Add(panoramic);
                            }
                            else
                            {
                                m_connectedPanoramics[m_connectedPanoramics.IndexOf(m_connectedPanoramics.Find(pano => pano.Id.Equals(panoramic.Id)))] = panoramic;
                            }
                            warp.DestinationPanoramic = panoramic;
                        }
                    }

                    for (int i = 0; i < TransparentSpots.Count; i++)
                    {
                        TransparentSpot spot = m_transparentSpots[i];

                        if (panoramic.Id == spot.DestinationId)
                        {
                            spot.DestinationPano = panoramic;
                        }
                    }

                    for (int i = 0; i < DepthmapTransparentSpots.Count; i++)
                    {
                        DepthmapTransparentSpot spot = m_depthtransparentSpots[i];

                        if (panoramic.Id == spot.DestinationId)
                        {
                            spot.DestinationPano = panoramic;
                        }
                    }

                    for (int i = 0; i < TransparentPublicSpots.Count; i++)
                    {
                        TransparentPublicSpot spot = m_transparentPublicSpots[i];

                        if (panoramic.Id == spot.DestinationId)
                        {
                            spot.DestinationPano = panoramic;
                        }
                    }
                }
            }
        }

        public void UpdateOnPanoAdded(PanoramicContent addedPanoramic)
        {
            // Runs once per matching warp, so two warps to the same pano add it twice and raise
            // E_OnUpdated twice; unlike Setup, no check for an existing Id is made, and spots are
            // not linked here.
            foreach (Warp warp in Warps.FindAll(warp => warp.DestinationId == addedPanoramic.Id))
            {
                warp.DestinationPanoramic = addedPanoramic;
                m_connectedPanoramics.Add(addedPanoramic);
                E_OnUpdated?.Invoke();
            }
        }

        public void UpdateOnPanoRemoved(PanoramicContent removedPanoramic)
        {
            // Only the first warp aimed at the removed pano is cleared, and List.Remove drops one
            // matching entry from ConnectedPanoramics.
            Warp warp = Warps.Find(warp => warp.DestinationId == removedPanoramic.Id);
            if (warp != null)
            {
                warp.DestinationPanoramic = null;
                m_connectedPanoramics.Remove(removedPanoramic);
                E_OnUpdated?.Invoke();
            }
        }

        #region Default ReadOnly List<Warps> Implementation
        public int Count { get => m_warps.Count; }
        public bool IsReadOnly => ((IList<Warp>)m_warps).IsReadOnly;

        /// <summary>
        /// Reads pass through to the warp list; assignments throw.
        /// </summary>
        public Warp this[int index] { get => m_warps[index]; set => ThrowErrorOnInputOperation(); }

        public bool Contains(Warp warp)
        {
            return m_warps.Contains(warp);
        }

        public int IndexOf(Warp item)
        {
            return m_warps.IndexOf(item);
        }

        public void Insert(int index, Warp item) => ThrowErrorOnInputOperation();
        public void RemoveAt(int index) => ThrowErrorOnInputOperation();
        public void Add(Warp item) => ThrowErrorOnInputOperation();
        public void Clear() => ThrowErrorOnInputOperation();
        public void CopyTo(Warp[] array, int arrayIndex)
        {
            m_warps.CopyTo(array, arrayIndex);
        }

        public bool Remove(Warp item)
        {
            ThrowErrorOnInputOperation();
            // The throw above means this return is never reached.
            return default;
        }

        public IEnumerator<Warp> GetEnumerator()
        {
            return m_warps.GetEnumerator();
        }

        /// <summary>
        /// Covers only TransparentSpots, not the depthmap or public spots.
        /// </summary>
        public IEnumerator<TransparentSpot> GetTransparentEnumerator()
        {
            return m_transparentSpots.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_warps.GetEnumerator();
        }

        private void ThrowErrorOnInputOperation()
        {
            throw new Exception("Only output operations are available on PanoConstellation");
        }
        #endregion
    }
}
