/*
 * Maps sound ids to audio clips and plays them. In Awake the library registers itself as Instance
 * and copies three inspector lists of id and clip pairs into one dictionary per sound kind. The
 * Play methods look an id up and hand its clip to AudioManager as a one-shot, or log a message
 * when no clip is registered. Awake must run before any Play call, since the dictionaries are
 * empty until then.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using UnityEngine;

namespace MIMELIO.Sound
{
    public class SoundLibrary : MonoBehaviour
    {
        public static SoundLibrary Instance { get; private set; }

        [HideInInspector] public List<UiSoundClip> UiSoundClips;
        [HideInInspector] public List<FxSoundClip> FxSoundClips;
        [HideInInspector] public List<FanfareClip> FanfareClips;

        private Dictionary<UiSound, AudioClip> _uiSounds = new Dictionary<UiSound, AudioClip>();
        private Dictionary<FxSound, AudioClip> _fxSounds = new Dictionary<FxSound, AudioClip>();
        private Dictionary<Fanfare, AudioClip> _fanfares = new Dictionary<Fanfare, AudioClip>();

        private void Awake()
        {
            Instance = this;

            // Entries with a None id or no clip are skipped; a repeated id keeps the clip from the
            // later entry, because indexer assignment replaces.
            for (var i = 0; i < UiSoundClips.Count; i++)
            {
                var uiSoundClip = UiSoundClips[i];
                if (uiSoundClip.SoundId == UiSound.None || uiSoundClip.Clip == null)
                {
                    continue;
                }

                _uiSounds[uiSoundClip.SoundId] = uiSoundClip.Clip;
            }

            for (var i = 0; i < FxSoundClips.Count; i++)
            {
                var fxSoundClip = FxSoundClips[i];
                if (fxSoundClip.SoundId == FxSound.None || fxSoundClip.Clip == null)
                {
                    continue;
                }

                _fxSounds[fxSoundClip.SoundId] = fxSoundClip.Clip;
            }

            for (int i = 0; i < FanfareClips.Count; ++i)
            {
                var fanfareClip = FanfareClips[i];
                if (fanfareClip.SoundId == Fanfare.None || fanfareClip.Clip == null)
                {
                    continue;
                }

                _fanfares[fanfareClip.SoundId] = fanfareClip.Clip;
            }

        }

        /// <summary>
        /// An unknown id only logs, and never throws. None always takes this path, since Awake
        /// never registers it.
        /// </summary>
        public void PlayUiSound(UiSound soundId)
        {
            if (_uiSounds.TryGetValue(soundId, out var clip))
            {
                AudioManager.Instance.PlayOneShot(clip);
            }
            else
            {
                Debug.Log("MISSING SOUND LIBRARY CLIP for UI Sound " + soundId);
            }
        }

        public void PlayFxSound(FxSound soundId)
        {
            if (_fxSounds.TryGetValue(soundId, out var clip))
            {
                AudioManager.Instance.PlayOneShot(clip);
            }
            else
            {
                Debug.Log("MISSING SOUND LIBRARY CLIP for FX Sound " + soundId);
            }
        }

        public void PlayFanfare(Fanfare soundId)
        {
            if (_fanfares.TryGetValue(soundId, out var clip))
            {
                AudioManager.Instance.PlayOneShot(clip);
            }
            else
            {
                Debug.Log("MISSING SOUND LIBRARY CLIP for Fanfare " + soundId);
            }
        }
    }
}
