using System;
using UnityEngine;

namespace MIMELIO.Sound
{
    /// <summary>
    /// Inspector pair of UI sound id and clip, read by SoundLibrary on Awake.
    /// </summary>
    [Serializable]
    public class UiSoundClip
    {
        public UiSound SoundId;
        public AudioClip Clip;
    }
}
