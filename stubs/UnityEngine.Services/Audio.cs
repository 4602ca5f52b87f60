// Stand-in for UnityEngine.AudioSource and AudioClip (Unity engine): playback as plain state on the simulated clock; no sound is made.
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear,
		Custom
	}

	public sealed class AudioClip : Object
	{
		private readonly float _length;

		internal AudioClip(string name, float length)
		{
			this.name = name;
			_length = length;
		}

		public float length => _length;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip(name, frequency > 0 ? (float)lengthSamples / frequency : 0f);
		}
	}

	// The play position follows Time.unscaledTime while playing; a clip that is not looped stops at its end (a clip of length 0
	// plays until stopped).
	public class AudioSource : Behaviour
	{
		private AudioClip _clip;
		private float _volume = 1f;
		private bool _playing;
		private float _startPosition;
		private float _startedAt;

		public bool loop { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		public AudioClip clip
		{
			get { return _clip; }
			set
			{
				_clip = value;
				_playing = false;
				_startPosition = 0f;
			}
		}

		public float volume
		{
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}

		public bool isPlaying
		{
			get
			{
				if (_playing && !loop && _clip != null && _clip.length > 0f && Position() >= _clip.length)
				{
					_playing = false;
					_startPosition = 0f;
				}
				return _playing;
			}
		}

		public float time
		{
			get
			{
				if (!isPlaying)
				{
					return _startPosition;
				}
				float t = Position();
				return loop && _clip != null && _clip.length > 0f ? t % _clip.length : t;
			}
			set
			{
				_startPosition = value < 0f ? 0f : value;
				_startedAt = Time.unscaledTime;
			}
		}

		public void Play()
		{
			if (_clip == null)
			{
				return;
			}
			if (_playing)
			{
				_startPosition = 0f;
			}
			_startedAt = Time.unscaledTime;
			_playing = true;
		}

		public void Stop()
		{
			_playing = false;
			_startPosition = 0f;
		}

		private float Position() => _startPosition + (Time.unscaledTime - _startedAt);
	}
}
