/*
 * Singleton that relays Picker.FilePicker's picked-path and cancel events as its own IPicker
 * events. It subscribes once, when the instance initialises, so ImagePicker receives every result
 * of a Pick through these events.
 */
using System;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    public class PCImagePicker : MonoSingleton<PCImagePicker>, IPicker
    {
        public event Action<string> E_OnImagePicked;
        public event Action E_OnCancelled;

        protected override void InitializeInstance()
        {
            Picker.FilePicker.E_OnFilePicked += OnImagePicked;
            Picker.FilePicker.E_OnCancelled += OnCancelled;
        }

        /// <summary>
        /// Opens the file picker; the chosen file comes back through its events.
        /// </summary>
        public void Pick()
        {
            Picker.FilePicker.Open();
        }

        private void OnImagePicked(string imagePath)
        {
            E_OnImagePicked.Invoke(imagePath);
        }

        private void OnCancelled()
        {
            E_OnCancelled.InvokeIfNotNull();
        }
    }
}
