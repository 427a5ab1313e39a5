/*
 * Image picking contract. Pick starts a selection, and outcomes arrive only through events: a
 * string for a picked image, or a cancellation.
 */
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;
using StbImageSharp;

namespace JaltaTec
{
    public interface IPicker
    {
        public event Action<string> E_OnImagePicked;
        public event Action E_OnCancelled;
        public void Pick();
    }
}
