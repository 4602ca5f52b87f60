/*
 * Plays sound effects, music and ambience through pools of AudioSource children created in Awake:
 * 32 effect channels, plus four music and four ambience slots that each pair a source with loop
 * and fade state. Effect calls pick a free channel or a caller's source and play the clip once.
 * Music and ambience calls claim a free slot and set its loop window. Update then runs every slot
 * each frame: it jumps back to the loop-in point, fades out slots marked as ending, and when a
 * slot finishes it raises OnMusicComplete or OnAmbienceComplete with the clip and clears it.
 * Effective volume is channel volume times master volume, or zero when muted, and each setter
 * pushes the new value to the sources it affects.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MIMELIO.Core
{
    public class AudioManager : MonoBehaviour
    {

        /// <summary>
        /// Assigned in Awake only if no instance exists yet and no AudioManager has been destroyed.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        // --------------------------------------------------------------------------------

        private static int SFX_CHANNELS = 32;
        /// <summary>
        /// Pool sizes fixed at start. The arrays below and every loop in Awake and Update are sized
        /// by them.
        /// </summary>
        private static int MUSIC_SOURCES = 4;
        private static int AMBIENCE_SOURCES = 4;

        /// <summary>
        /// Event raised with the clip of a music or ambience slot that finished playing during
        /// Update.
        /// </summary>
        public class MusicCompleteCallback : UnityEvent<AudioClip> { }

        public MusicCompleteCallback OnMusicComplete = new MusicCompleteCallback();
        public MusicCompleteCallback OnAmbienceComplete = new MusicCompleteCallback();

        /// <summary>
        /// Per-slot state for music and ambience. loopInTime and loopOutTime are seconds into the
        /// clip; when canLoop is set, reaching loopOutTime jumps back to loopInTime. ending marks a
        /// slot being stopped, fadeOutTime is the fade time still left, and loopWhileFading keeps
        /// the loop jump active during that fade.
        /// </summary>
        private class MusicSource
        {
            public AudioSource source;
            public bool canLoop;
            public float loopInTime;
            public float loopOutTime;
            public float fadeOutTime;
            public bool loopWhileFading;
            public bool ending;
        }

        // --------------------------------------------------------------------------------

        private float _sfxVolume = 1.0f;
        private float _musicVolume = 1.0f;
        private float _ambienceVolume = 1.0f;
        /// <summary>
        /// These defaults are replaced by PlayerPrefs values in Awake.
        /// </summary>
        private float _masterVolume = 0.75f;
        private bool _muteAll = false;

        /// <summary>
        /// Filled in Awake. Every music and ambience entry is expected to exist before any setter
        /// or Update runs.
        /// </summary>
        private AudioSource[] _sources = new AudioSource[SFX_CHANNELS];
        private MusicSource[] _musicSources = new MusicSource[MUSIC_SOURCES];
        private MusicSource[] _ambienceSources = new MusicSource[AMBIENCE_SOURCES];

        // --------------------------------------------------------------------------------

        private void _UpdateSFXVolumes()
        {
            // Only effect channels that exist are touched. Muted sets 0; otherwise the level is
            // sfx times master, e.g. 0.5 × 0.75 = 0.375.
            for (var i = 0; i < _sources.Length; ++i)
            {
                var source = _sources[i];
                if (source != null)
                {
                    source.volume = _muteAll ? 0.0f : _sfxVolume * _masterVolume;
                }
            }
        }

        private void _UpdateMusicVolumes()
        {
            for (var i = 0; i < _musicSources.Length; ++i)
            {
                var music = _musicSources[i];
                // Slots with no clip are skipped; a slot gets its level again when a clip is
                // started on it.
                if (music.source.clip != null)
                {
                    music.source.volume = _muteAll ? 0.0f : _musicVolume * _masterVolume;
                }
            }
        }

        private void _UpdateAmbienceVolumes()
        {
            for (var i = 0; i < _ambienceSources.Length; ++i)
            {
                var ambience = _ambienceSources[i];
                if (ambience.source.clip != null)
                {
                    ambience.source.volume = _muteAll ? 0.0f : _ambienceVolume * _masterVolume;
                }
            }
        }

        public float MasterVolume
        {
            get { return _masterVolume; }
            // Master affects every pool, so all three update passes run.
            set { _masterVolume = value; _UpdateSFXVolumes(); _UpdateMusicVolumes(); _UpdateAmbienceVolumes(); }
        }

        public float SfxVolume
        {
            get { return _sfxVolume; }
            set { _sfxVolume = value; _UpdateSFXVolumes(); }
        }

        public float MusicVolume
        {
            get { return _musicVolume; }
            set { _musicVolume = value; _UpdateMusicVolumes(); }
        }

        public float AmbienceVolume
        {
            get { return _ambienceVolume; }
            set { _ambienceVolume = value; _UpdateAmbienceVolumes(); }
        }

        public bool Mute
        {
            get { return _muteAll; }
            // Muting writes zero to the sources rather than pausing them; unmuting restores
            // channel times master.
            set { _muteAll = value; _UpdateSFXVolumes(); _UpdateMusicVolumes(); _UpdateAmbienceVolumes(); }
        }
        /// <summary>
        /// Creates a child GameObject with an AudioSource, so every source moves with this manager.
        /// The initial level ignores Mute. Music and ambience slots both pass true, so both start
        /// at the music level.
        /// </summary>
        AudioSource CreateSource(string sourceName, bool isMusic)
        {
            var sourceObj = new GameObject(sourceName, typeof(AudioSource));
            sourceObj.transform.SetParent(transform);
            var source = sourceObj.GetComponent<AudioSource>();
            source.volume = (isMusic ? _musicVolume : _sfxVolume) * _masterVolume;
            return source;
        }

        private void Awake()
        {
            // _applicationIsQuitting is static and set by OnDestroy, so once any AudioManager is
            // destroyed no later one becomes Instance. The pools below are still built either way.
            if (Instance == null && !_applicationIsQuitting)
            {
                Instance = this;
            }

            // Volumes come from PlayerPrefs with 0.75 defaults. Ambience reads the music key and
            // falls back to the music value, so it always starts equal to _musicVolume.
            _sfxVolume = PlayerPrefs.GetFloat("SFX Volume", 0.75f);
            _musicVolume = PlayerPrefs.GetFloat("Music Volume", 0.75f);
            _ambienceVolume = PlayerPrefs.GetFloat("Music Volume", _musicVolume);
            _masterVolume = PlayerPrefs.GetFloat("Master Volume", 0.75f);

            for (int i = 0; i < SFX_CHANNELS; ++i)
            {
                var source = CreateSource("SFX Source " + i, false);
                _sources[i] = source;
            }

            for (int i = 0; i < MUSIC_SOURCES; ++i)
            {
                var music = new MusicSource();

                music.source = CreateSource("Music Source " + i, true);
                music.source.rolloffMode = AudioRolloffMode.Linear;
                music.source.maxDistance = 1000.0f;
                music.source.minDistance = 0.01f;

                // Default slot state: looping allowed, a zero loop window, and not ending. Each
                // start call overwrites these.
                music.canLoop = true;
                music.loopInTime = 0.0f;
                music.loopOutTime = 0.0f;
                music.fadeOutTime = 0.0f;
                music.loopWhileFading = false;
                music.ending = false;

                _musicSources[i] = music;
            }

            for (int i = 0; i < AMBIENCE_SOURCES; ++i)
            {
                var ambience = new MusicSource();

                ambience.source = CreateSource("Ambience Source " + i, true);
                ambience.source.rolloffMode = AudioRolloffMode.Linear;
                ambience.source.maxDistance = 1000.0f;
                ambience.source.minDistance = 0.01f;

                ambience.canLoop = true;
                ambience.loopInTime = 0.0f;
                ambience.loopOutTime = 0.0f;
                ambience.fadeOutTime = 0.0f;
                ambience.loopWhileFading = false;
                ambience.ending = false;

                _ambienceSources[i] = ambience;
            }
        }

        // --------------------------------------------------------------------------------

        private bool UpdateMusicOrAmbienceSource(MusicSource music)
        {
            // Advances one slot by a frame and returns true when the slot has finished; the caller
            // uses that to raise the completion event. A slot with no source or no clip returns
            // false.
            var done = false;
            if (music != null)
            {
                if (music.source != null && music.source.clip != null)
                {
                    if (music.source.isPlaying)
                    {
                        // Loop jump: once playback passes loopOutTime it is sent back to
                        // loopInTime. The exception is a slot that is ending without
                        // loopWhileFading, so the fade can run out the clip.
                        if (music.canLoop && music.source.time >= music.loopOutTime)
                        {
                            if (music.loopWhileFading || !music.ending)
                            {
                                music.source.time = music.loopInTime;
                            }
                        }

                        // Fade-out: reaching the clip end stops the slot. Otherwise the remaining
                        // fade time drops by the frame time, and the volume is scaled by
                        // remaining/(remaining + frame), which makes the fade linear. Example:
                        // fadeOutTime 1.0 with 0.25 s frames scales by 0.75/1.0, then 0.5/0.75,
                        // then 0.25/0.5, leaving 0.25 of the starting level; the next frame stops
                        // the slot.
                        if (music.ending)
                        {
                            if (music.source.time >= music.source.clip.length)
                            {
                                music.source.Stop();
                                done = true;
                            }
                            else
                            {
                                music.fadeOutTime -= Time.deltaTime;
                                if (music.fadeOutTime <= 0.0f)
                                {
                                    music.source.Stop();
                                    done = true;
                                }
                                else
                                {
                                    music.source.volume *= music.fadeOutTime / (music.fadeOutTime + Time.deltaTime);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A stopped source that may loop and is not ending is restarted from its
                        // current time, while a one-shot is finished. A looping slot that is
                        // ending and already stopped is left as it is and does not report done.
                        if (music.canLoop && !music.ending)
                        {
                            music.source.Play();
                        }
                        else if (!music.canLoop)
                        {
                            music.source.Stop();
                            done = true;
                        }
                    }
                }
            }
            return done;
        }

        private void UpdateMusic()
        {
            for (int i = 0; i < MUSIC_SOURCES; ++i)
            {
                MusicSource music = _musicSources[i];
                // The clip is read before the update because a finished slot has its clip cleared,
                // and the event must still name it. Clearing the clip frees the slot, since the
                // play methods treat a null clip as free.
                var clip = music.source.clip;
                bool done = UpdateMusicOrAmbienceSource(music);
                if (done)
                {
                    OnMusicComplete.Invoke(clip);
                    music.source.clip = null;
                }
            }
        }

        private void UpdateAmbience()
        {
            for (int i = 0; i < AMBIENCE_SOURCES; ++i)
            {
                MusicSource music = _ambienceSources[i];
                var clip = music.source.clip;
                bool done = UpdateMusicOrAmbienceSource(music);
                if (done)
                {
                    OnAmbienceComplete.Invoke(clip);
                    music.source.clip = null;
                }
            }
        }

        /// <summary>
        /// Music, then ambience, each frame. All timing uses Time.deltaTime, so slots advance only
        /// while this component updates.
        /// </summary>
        private void Update()
        {
            UpdateMusic();
            UpdateAmbience();
        }

        // --------------------------------------------------------------------------------

        private static bool _applicationIsQuitting = false;

        /// <summary>
        /// Marks quitting for every later Awake. The flag is static and is not reset here.
        /// </summary>
        private void OnDestroy()
        {
            _applicationIsQuitting = true;
        }

        // --------------------------------------------------------------------------------
        // Public hooks.

        public void PlayOneShot(AudioClip toPlay)
        {
            // The cast selects the GameObject overload; passing null there means a pooled effect
            // channel is used.
            PlayOneShot(toPlay, (GameObject)null);
        }

        /// <summary>
        /// Plays on the given source at the current effect level, replacing whatever clip it had.
        /// </summary>
        public void PlayOneShot(AudioClip toPlay, AudioSource source)
        {
            source.clip = toPlay;
            source.volume = _muteAll ? 0.0f : _masterVolume * _sfxVolume;
            source.Play();
        }

        public void PlayOneShot(AudioClip toPlay, GameObject sourceObj)
        {
            AudioSource source = null;

            // Pooled path: takes the first channel that has no clip, is not playing, or has passed
            // its clip's end.
            if (sourceObj == null)
            {
                for (int i = 0; i < SFX_CHANNELS; ++i)
                {
                    source = _sources[i];
                    if (source.clip == null || !source.isPlaying || source.time >= source.clip.length)
                    {
                        source = _sources[i];
                        break;
                    }
                }

                if (source == null)
                {
                    Debug.LogWarning("No available audio sources for SFX.");
                    return;
                }
            }
            else
            {
                // Caller's object path: the object must carry an AudioSource. If that source is
                // already playing, the call does nothing; otherwise the object is moved to the
                // manager's position before playing.
                source = sourceObj.GetComponent<AudioSource>();
                if (source == null)
                {
                    Debug.LogError("Trying to play an audio clip on an object that is not an AudioSource.");
                    return;
                }

                if (source.isPlaying)
                {
                    return;
                }

                sourceObj.transform.position = transform.position;
            }

            PlayOneShot(toPlay, source);
        }

        /// <summary>
        /// Plays a clip once on a music slot. Without allowOverlay, the scan checks every slot
        /// while remembering the first free one. If the clip is already playing somewhere, it
        /// clears that slot's ending flag, which stops Update fading it, and returns without
        /// starting a second copy. With allowOverlay, the scan stops at the first free slot.
        /// </summary>
        public void PlayMusicTrack(AudioClip toPlay, bool allowOverlay = false)
        {
            MusicSource music = null;
            for(var i = 0; i < MUSIC_SOURCES; ++i)
            {
                var iter = _musicSources[i];
                if (!allowOverlay && iter.source.clip == toPlay && iter.source.isPlaying)
                {
                    music = null;
                    iter.ending = false;
                    return;
                }

                if (iter.source.clip == null || !iter.source.isPlaying || iter.source.time >= iter.source.clip.length )
                {
                    music = (music == null) ? iter : music;
                    if (allowOverlay)
                    {
                        break;
                    }
                }
            }

            if (music != null)
            {
                music.source.transform.position = transform.position;
            }

            if (music == null)
            {
                Debug.LogWarning("No available audio sources for music.");
                return;
            }

            if (music.source == null)
            {
                Debug.LogError("Trying to play an audio clip on an object that is not an AudioSource.");
                return;
            }

            // Setting canLoop false with loopOutTime at the clip length makes Update stop the slot
            // and raise OnMusicComplete when playback ends.
            if (!music.source.isPlaying)
            {
                music.source.clip = toPlay;
                music.source.volume = _muteAll ? 0.0f : _musicVolume * _masterVolume;
                music.ending = false;
                music.loopInTime = 0.0f;
                music.loopOutTime = toPlay.length;
                music.canLoop = false;
                music.loopWhileFading = false;
                music.source.loop = false;
                music.source.Play();
            }
        }

        public void StartMusic(AudioClip toPlay, float loopInTime, float loopOutTime, bool allowOverlay = false)
        {
            // Clamps the loop window to the clip. An end before the start or past the clip becomes
            // the clip length; a start below zero or past the clip becomes zero. For a 120 s clip,
            // in 10 and out 200 becomes in 10, out 120, and in 30, out 20 becomes in 30, out 120.
            if (loopOutTime < loopInTime)
            {
                loopOutTime = toPlay.length;
            }

            if (loopOutTime > toPlay.length)
            {
                loopOutTime = toPlay.length;
            }

            if (loopInTime < 0.0f)
            {
                loopInTime = 0.0f;
            }

            if (loopInTime > toPlay.length)
            {
                loopInTime = 0.0f;
            }

            // Slot choice is the same as in PlayMusicTrack.
            MusicSource music = null;
            for (var i = 0; i < MUSIC_SOURCES; ++i)
            {
                var iter = _musicSources[i];
                if (!allowOverlay && iter.source.clip == toPlay && iter.source.isPlaying)
                {
                    music = null;
                    iter.ending = false;
                    return;
                }

                if (iter.source.clip == null || !iter.source.isPlaying || iter.source.time >= iter.source.clip.length)
                {
                    music = (music == null) ? iter : music;
                    if (allowOverlay)
                    {
                        break;
                    }
                }
            }

            if (music != null)
            {
                music.source.transform.position = transform.position;
            }

            if (music == null)
            {
                Debug.LogWarning("No available audio sources for music.");
                return;
            }

            if (music.source == null)
            {
                Debug.LogError("Trying to play an audio clip on an object that is not an AudioSource.");
                return;
            }

            if (!music.source.isPlaying)
            {
                music.source.clip = toPlay;
                music.source.volume = _muteAll ? 0.0f : _musicVolume * _masterVolume;
                music.ending = false;
                music.loopInTime = loopInTime;
                music.loopOutTime = loopOutTime;
                // A window of 0.5 s or less is treated as no loop: in 10, out 10.3 plays through
                // once and then completes. loopWhileFading keeps the loop jump active during a
                // fade-out.
                music.canLoop = Mathf.Abs(music.loopOutTime - music.loopInTime) > 0.5f;
                music.loopWhileFading = true;
                // When the loop end is the clip end, AudioSource.loop is also set so the source
                // itself wraps at the end.
                if (Mathf.Abs(loopOutTime - toPlay.length) < Mathf.Epsilon)
                {
                    music.source.loop = true;
                }
                music.source.Play();
            }
        }

        /// <summary>
        /// Marks each playing slot with this clip as ending, so Update fades it over fadeOutTime
        /// seconds. A fade shorter than Mathf.Epsilon, including zero or a negative value, stops
        /// and clears the slot at once. That path clears the clip before Update sees it, so
        /// OnMusicComplete is not raised.
        /// </summary>
        public void StopMusic(AudioClip music, float fadeOutTime)
        {
            for (var i = 0; i < _musicSources.Length; ++i)
            {
                MusicSource source = _musicSources[i];
                if (source.source != null && source.source.clip == music && source.source.isPlaying)
                {
                    source.ending = true;
                    source.fadeOutTime = fadeOutTime;

                    if (fadeOutTime < Mathf.Epsilon)
                    {
                        source.source.Stop();
                        source.source.clip = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same as StopMusic, but for every playing music slot regardless of its clip.
        /// </summary>
        public void StopAllMusic(float fadeOutTime)
        {
            for (var i = 0; i < _musicSources.Length; ++i)
            {
                MusicSource source = _musicSources[i];
                if (source.source.clip != null && source.source.isPlaying)
                {
                    source.ending = true;
                    source.fadeOutTime = fadeOutTime;

                    if (fadeOutTime < Mathf.Epsilon)
                    {
                        source.source.Stop();
                        source.source.clip = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of StartMusic for the ambience pool, using the ambience volume; finished slots
        /// raise OnAmbienceComplete.
        /// </summary>
        public void StartAmbience(AudioClip toPlay, float loopInTime, float loopOutTime, bool allowOverlay = false)
        {
            if (loopOutTime < loopInTime)
            {
                loopOutTime = toPlay.length;
            }

            if (loopOutTime > toPlay.length)
            {
                loopOutTime = toPlay.length;
            }

            if (loopInTime < 0.0f)
            {
                loopInTime = 0.0f;
            }

            if (loopInTime > toPlay.length)
            {
                loopInTime = 0.0f;
            }

            MusicSource ambience = null;
            for (var i = 0; i < AMBIENCE_SOURCES; ++i)
            {
                var iter = _ambienceSources[i];
                if (!allowOverlay && iter.source.clip == toPlay && iter.source.isPlaying)
                {
                    ambience = null;
                    iter.ending = false;
                    return;
                }

                if (iter.source.clip == null || !iter.source.isPlaying || iter.source.time >= iter.source.clip.length)
                {
                    ambience = (ambience == null) ? iter : ambience;
                    if (allowOverlay)
                    {
                        break;
                    }
                }
            }

            if (ambience != null)
            {
                ambience.source.transform.position = transform.position;
            }

            if (ambience == null)
            {
                Debug.LogWarning("No available audio sources for music.");
                return;
            }

            if (ambience.source == null)
            {
                Debug.LogError("Trying to play an audio clip on an object that is not an AudioSource.");
                return;
            }

            if (!ambience.source.isPlaying)
            {
                ambience.source.clip = toPlay;
                ambience.source.volume = _muteAll ? 0.0f : _ambienceVolume * _masterVolume;
                ambience.ending = false;
                ambience.loopInTime = loopInTime;
                ambience.loopOutTime = loopOutTime;
                ambience.canLoop = Mathf.Abs(ambience.loopOutTime - ambience.loopInTime) > 0.5f;
                ambience.loopWhileFading = true;
                if (Mathf.Abs(loopOutTime - toPlay.length) < Mathf.Epsilon)
                {
                    ambience.source.loop = true;
                }
                ambience.source.Play();
            }
        }

        /// <summary>
        /// Mirror of StopMusic for ambience slots.
        /// </summary>
        public void StopAmbience(AudioClip music, float fadeOutTime)
        {
            for (var i = 0; i < _ambienceSources.Length; ++i)
            {
                MusicSource source = _ambienceSources[i];
                if (source.source != null && source.source.clip == music && source.source.isPlaying)
                {
                    source.ending = true;
                    source.fadeOutTime = fadeOutTime;

                    if (fadeOutTime < Mathf.Epsilon)
                    {
                        source.source.Stop();
                        source.source.clip = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of StopAllMusic for ambience slots.
        /// </summary>
        public void StopAllAmbience(float fadeOutTime)
        {
            for (var i = 0; i < _ambienceSources.Length; ++i)
            {
                MusicSource source = _ambienceSources[i];
                if (source.source.clip != null && source.source.isPlaying)
                {
                    source.ending = true;
                    source.fadeOutTime = fadeOutTime;

                    if (fadeOutTime < Mathf.Epsilon)
                    {
                        source.source.Stop();
                        source.source.clip = null;
                    }
                }
            }
        }
    }
}
