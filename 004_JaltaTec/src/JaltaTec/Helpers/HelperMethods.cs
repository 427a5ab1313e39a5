/*
 * Declares a static helper class whose one method, PrintSystemInfo, takes no arguments and returns
 * nothing.
 */
using OpenAI;
using System.IO.IsolatedStorage;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using DG.Tweening;

namespace JaltaTec.Helpers
{
    public static class HelperMethods
    {
        public static void PrintSystemInfo()
        {
        }
    }
}
