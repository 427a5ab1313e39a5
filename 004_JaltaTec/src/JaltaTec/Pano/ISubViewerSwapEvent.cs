/*
 * One part of the partial ISubViewer interface, adding a parameterless event for swaps.
 */
using System;

namespace JaltaTec.Pano
{
    public partial interface ISubViewer
    {
        public event Action E_OnSwapped;
    }
}
