/*
 * Inspector pairing of a Fanfare id with its clip, indexed by SoundLibrary.
 */
using System;
using UnityEngine;

namespace MIMELIO.Sound
{
    [Serializable]
    public class FanfareClip
    {
        public Fanfare SoundId;
        public AudioClip Clip;
    }
}
