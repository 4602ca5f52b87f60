/*
 * Plays music tracks by id through AudioManager and decides what follows when one ends. PlayTrack
 * finds the track's spec and either queues it behind the current track or starts the LoadAndPlay
 * coroutine. That coroutine loads the clip asynchronously, records it in _nowPlaying and starts
 * it, using the spec's loop points when looping. AudioManager's completion event, subscribed in
 * Start, calls OnMusicComplete. It uses _shuffle, _looping, _nowPlaying.Repeat and _trackQueue to
 * pick a random track, restart the loop, rotate the queue, replay, or unload the clip.
 */
using System.Collections;
using System.Collections.Generic;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Core
{
    public class MusicLibrary : MonoBehaviour
    {
        // -------------------------------------------------------------------------
        #region Singleton implementation

        public static MusicLibrary Instance { get; private set; }

        /// <summary>
        /// The newest instance replaces Instance; an earlier one stays alive but is no longer
        /// reachable through it, and an error is logged.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Multiple Music Library instances detected!");
            }

            Instance = this;
        }

        #endregion

        // -------------------------------------------------------------------------
        #region Inner classes

        private class NowPlaying
        {
            public MusicTrackSpec Spec;
            public AudioClip Clip;
            public bool Repeat;
        }

        #endregion

        // -------------------------------------------------------------------------
        #region Serialized fields

        [SerializeField]
        public MusicTrackSpec[] tracks;
        [SerializeField]
        public bool _shuffle;
        
        #endregion

        
        // -------------------------------------------------------------------------
        #region Internal data

        private NowPlaying _nowPlaying = new NowPlaying();
        /// <summary>
        /// Tracks waiting behind a repeating track; on completion the head is dequeued to play and
        /// the finished entry goes to the back.
        /// </summary>
        private Queue<NowPlaying> _trackQueue = new Queue<NowPlaying>();
        private bool _looping;
        #endregion

        // -------------------------------------------------------------------------
        #region Public API

        void Start()
        {
            AudioManager.Instance.OnMusicComplete.AddListener(OnMusicComplete);
        }

        public void ShuffleTracks()
        {
            _shuffle = true;
            if (_nowPlaying.Spec == null)
            {
                MusicId shuffledID = (MusicId)UnityEngine.Random.Range(0, 1);
                PlayTrack(shuffledID);
            }
        }
        public void PlayTrack(MusicId id, bool shouldLoop = true)
        {
            bool foundTrack = false;
            for (int i = 0; i < tracks.Length; i++)
            {
                var track = tracks[i];
                if (track.id == id)
                {
                    // The new track waits in the queue only while a loaded, repeating, non-looping
                    // track with a different id plays without shuffle; otherwise it replaces the
                    // current track at once.
                    if (_nowPlaying.Spec != null && _nowPlaying.Clip != null && _nowPlaying.Repeat && !_looping && !_shuffle && _nowPlaying.Spec.id != id)
                    {
                        var nextUp = new NowPlaying()
                        {
                            Spec = track,
                            Repeat = shouldLoop
                        };
                        _trackQueue.Enqueue(nextUp);
                    }
                    else
                    {
                        // Clearing Spec and Clip at once makes completion events for the old clip
                        // miss the match in OnMusicComplete, so they are ignored until LoadAndPlay
                        // fills both.
                        _nowPlaying.Clip = null;
                        _nowPlaying.Spec = null;
                        _nowPlaying.Repeat = shouldLoop;

                        StartCoroutine(LoadAndPlay(track, shouldLoop));
                    }
                    
                    foundTrack = true;
                    break;
                }   
            }

            if (!foundTrack)
            {
                Debug.LogFormat("Failed to find music track {0}", id);
            }
        }

        private IEnumerator LoadAndPlay(MusicTrackSpec spec, bool shouldLoop)
        {
            var req = Resources.LoadAsync(spec.audioResource);
            yield return req;

            if (req.isDone && req.asset != null)
            {
                _nowPlaying.Clip = req.asset as AudioClip;
                _nowPlaying.Spec = spec;
                _nowPlaying.Repeat = shouldLoop;
                _looping = shouldLoop;
                if (_looping)
                {
                    AudioManager.Instance.StartMusic(_nowPlaying.Clip, _nowPlaying.Spec.loopInTime, _nowPlaying.Spec.loopOutTime, false);
                }
                else
                {
                    AudioManager.Instance.PlayMusicTrack(_nowPlaying.Clip, false);
                }
            }
            else
            {
                // On failure only a log is written, and _nowPlaying is left unfilled.
                Debug.LogFormat("Failed to load music track {0}", spec.audioResource);
            }
        }

        public void StopMusic()
        {
            if (_nowPlaying != null)
            {
                AudioManager.Instance.StopMusic(_nowPlaying.Clip, 1.5f);
                // Forgetting spec and clip makes OnMusicComplete ignore the stopped clip's
                // completion event.
                _nowPlaying.Spec = null;
                _nowPlaying.Clip = null;
            }

            _shuffle = false;
        }

        #endregion

        // -------------------------------------------------------------------------
        #region Event handlers

        private void OnMusicComplete(AudioClip clip)
        {
            if(_nowPlaying == null)
            {
                Resources.UnloadAsset(clip);
            }
            // Events for any clip other than the one in _nowPlaying are ignored.
            if (_nowPlaying.Clip == clip)
            {
                if (_shuffle)
                {
                    Resources.UnloadAsset(clip);
                    _nowPlaying.Clip = null;
                    // Picks uniformly from all tracks, the one just finished included; with
                    // _shuffle set PlayTrack never queues, so the pick always loads and plays.
                    MusicId shuffledID = tracks[UnityEngine.Random.Range(0, tracks.Length)].id;
                    PlayTrack(shuffledID);
                }
                else if(_looping)
                {
                    // Restarts the same clip with the spec's loop-in and loop-out times.
                    AudioManager.Instance.StartMusic(_nowPlaying.Clip, _nowPlaying.Spec.loopInTime, _nowPlaying.Spec.loopOutTime, false);
                }
                else if (_nowPlaying.Repeat)
                {
                    if (_trackQueue.Count > 0)
                    {
                        var nextUp = _trackQueue.Dequeue();
                        // When the dequeued entry holds the same spec object as the finished
                        // track, the loaded clip is handed over and replayed instead of being
                        // unloaded and loaded again.
                        if (_nowPlaying.Spec == nextUp.Spec)
                        {
                            nextUp.Clip = _nowPlaying.Clip;
                            _nowPlaying.Clip = null;
                            AudioManager.Instance.PlayMusicTrack(nextUp.Clip, false);
                        }
                        else
                        {
                            Resources.UnloadAsset(clip);
                            _nowPlaying.Clip = null;

                            // The dequeued track is loaded as non-looping.
                            StartCoroutine(LoadAndPlay(nextUp.Spec, false));
                        }
                        
                        _trackQueue.Enqueue(_nowPlaying);
                        // The finished entry goes to the back of the queue and the dequeued one
                        // becomes current, so later events match its clip.
                        _nowPlaying = nextUp;
                    }
                    else
                    {
                        // With nothing queued, the same clip plays once more.
                        AudioManager.Instance.PlayMusicTrack(_nowPlaying.Clip, false);
                    }
                }
                else
                {
                    // Not shuffling, looping or repeating: the clip is unloaded and the music
                    // ends.
                    Resources.UnloadAsset(clip);
                    _nowPlaying.Clip = null;   
                }
            }
        }

        #endregion
    }
}
