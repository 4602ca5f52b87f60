/*
 * Picks, loads and restarts ambient background tracks through the shared AudioManager, either one
 * track per book or a random shuffle. _nowPlaying holds the spec and clip of the track last handed
 * to AudioManager. It is cleared when a track is stopped or a new one is requested, and filled
 * only after LoadAndPlay's asynchronous load succeeds. Start subscribes OnAmbienceComplete, which
 * either requests a new random track or restarts the same clip, depending on shuffle.
 */
using System.Collections;
using UnityEngine;
using MIMELIO.Data;

namespace MIMELIO.Core
{
	public class AmbientAudioLibrary : MonoBehaviour
	{
		/// <summary>
		/// Set by Awake; a second instance logs an error and then replaces the first.
		/// </summary>
		public static AmbientAudioLibrary Instance { get; private set; }

		[SerializeField]
		public AmbientTrackSpec[] tracks;

		[SerializeField]
		public bool		shuffle = true;

		private NowPlaying _nowPlaying = new NowPlaying();

		class NowPlaying
		{
			public AmbientTrackSpec spec;
			public AudioClip		clip;
		}

		void
		Awake()
		{
			if (Instance != null) {
				Debug.LogError("Multiple Ambient Audio Library instances detected!");
			}
			Instance = this;
		}

		void
		Start()
		{
			AudioManager.Instance.OnAmbienceComplete.AddListener(OnAmbienceComplete);
		}

		//--------------------------------

		public void
		ShuffleTracks()
		{
			shuffle = true;

			// Always start with nothing playing
			if (_nowPlaying.spec == null) {
				// Random.Range with int arguments excludes the upper bound, so the id is drawn
				// from 0 through 11. While LoadAndPlay is still loading, the spec is null, so a
				// call at that point starts a second load.
				AmbientAudioId startId = (AmbientAudioId) Random.Range(0, 12);
				PlayTrack(startId);
			}
		}

		public void
		PlayBookTrack(BookId bookId)
		{
			shuffle = false;

			// Only a track from a different book is stopped, with 1.5f passed to StopAmbience; for
			// the same book the state is cleared below and the track is loaded again.
			if (_nowPlaying.spec != null && _nowPlaying.spec.book != bookId) {
				AudioManager.Instance.StopAmbience(_nowPlaying.clip, 1.5f);
				_nowPlaying.clip = null;
				_nowPlaying.spec = null;
			}
	
			bool found = false;
			// The first track whose book matches wins; later matches are ignored.
			for (int i=0; i<tracks.Length; i++) {
				var track = tracks[i];

				if (track.book == bookId) {
					_nowPlaying.clip = null;
					_nowPlaying.spec = null;

					StartCoroutine( LoadAndPlay(track) );

					found = true;
					break;
				}
			}

			if (!found) {
				Debug.LogFormat("Failed to find audio track for book {0}", bookId);
			}
		}
	
		public void
		PlayTrack(AmbientAudioId id)
		{
			if (_nowPlaying.spec != null && _nowPlaying.spec.id != id) {
				AudioManager.Instance.StopAmbience(_nowPlaying.clip, 1.5f);
				_nowPlaying.clip = null;
				_nowPlaying.spec = null;
			}
	
			bool found = false;
			for (int i=0; i<tracks.Length; i++) {
				var track = tracks[i];

				if (track.id == id) {
					_nowPlaying.clip = null;
					_nowPlaying.spec = null;

					StartCoroutine( LoadAndPlay(track) );

					found = true;
					break;
				}
			}

			if (!found) {
				Debug.LogFormat("Failed to find audio track {0}", id);
			}
		}

		private IEnumerator
		LoadAndPlay(AmbientTrackSpec spec)
		{
			var req = Resources.LoadAsync(spec.audioResource);
			// _nowPlaying stays empty until the load finishes, so a failed load leaves nothing
			// marked as playing.
			yield return req;
			if (req.isDone && req.asset != null) {
				_nowPlaying.clip = req.asset as AudioClip;
				_nowPlaying.spec = spec;
				AudioManager.Instance.StartAmbience(_nowPlaying.clip, _nowPlaying.spec.loopInTime, _nowPlaying.spec.loopOutTime);
			} else {
				Debug.LogFormat("Failed to load audio track {0}", spec.audioResource);
			}
		}

		public void
		StopAmbientAudio()
		{
			if (_nowPlaying != null) {
				AudioManager.Instance.StopAmbience(_nowPlaying.clip, 1.5f);
				_nowPlaying.spec = null;
				_nowPlaying.clip = null;
			}
			shuffle = false;
		}

		private void
		OnAmbienceComplete(AudioClip clip)
		{
			// if we were already stopped
			if (_nowPlaying == null) {
				Resources.UnloadAsset(clip);
			}
		
			// if our clip has completed
			if (_nowPlaying.clip == clip) {
				// if we're a shuffler, start something new
				if (shuffle) {
					// Only the clip this library last started gets here. In shuffle mode the
					// finished clip is unloaded and a random id from 0 through 11 is requested.
					Resources.UnloadAsset(clip);
					_nowPlaying.clip = null;
					AmbientAudioId next = (AmbientAudioId) Random.Range(0, 12);
					PlayTrack(next);
				} else {
					// otherwise play the same track
					AudioManager.Instance.StartAmbience(_nowPlaying.clip, _nowPlaying.spec.loopInTime, _nowPlaying.spec.loopOutTime);
				}
			}
		}
	}
}
