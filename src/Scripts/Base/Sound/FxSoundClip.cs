/*
 * Inspector pairing of an FxSound id with its clip, indexed by SoundLibrary.
 */
using System;
using UnityEngine;

namespace MIMELIO.Sound
{
    [Serializable]
    public class FxSoundClip
    {
        public FxSound SoundId;
        public AudioClip Clip;
    }
}
