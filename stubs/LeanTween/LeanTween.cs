// Stand-in for LeanTween (third-party tweening library): tweens run by a hidden MonoBehaviour in the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
	notUsed,
	linear,
	easeInCirc,
	easeOutCirc,
	easeInOutCirc,
	easeOutBack,
	easeShake
}

public class LTDescr
{
	internal bool _done;
	internal GameObject _target;
	internal bool _hasTarget;
	internal float _time;
	internal float _delay;
	internal float _elapsed;
	internal float _speed = -1f;
	internal int _loopCount;
	internal bool _pingPong;
	internal bool _reverse;
	internal bool _started;
	internal LeanTweenType _ease = LeanTweenType.linear;
	internal Vector3 _from;
	internal Vector3 _to;
	internal Func<Vector3> _begin;
	internal Action<Vector3> _apply;
	internal Action _onComplete;
	internal Action _onStart;
	internal Action<float> _onUpdate;

	public int id { get; internal set; }
	/// <summary>
	/// Here uniqueId is just id, unlike LeanTween, where it packs the pooled slot id with a reuse
	/// counter so a recycled slot gets a new value.
	/// </summary>
	public int uniqueId => id;

	public LTDescr setEase(LeanTweenType easeType)
	{
		_ease = easeType;
		return this;
	}

	public LTDescr setEaseInCirc()
	{
		return setEase(LeanTweenType.easeInCirc);
	}

	public LTDescr setDelay(float delay)
	{
		_delay = delay;
		return this;
	}

	public LTDescr setSpeed(float speed)
	{
		_speed = speed;
		return this;
	}

	public LTDescr setRepeat(int repeat)
	{
		_loopCount = repeat;
		return this;
	}

	public LTDescr setLoopPingPong(int loops)
	{
		_pingPong = true;
		_loopCount = loops == 0 ? -1 : loops * 2;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		_onComplete = onComplete;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		_onStart = onStart;
		return this;
	}

	public LTDescr setOnUpdate(Action<float> onUpdate)
	{
		_onUpdate = onUpdate;
		return this;
	}

	// Advances the tween by dt seconds; true when it has finished (or its target is gone).
	internal bool Step(float dt)
	{
		if (_hasTarget && _target == null)
		{
			return true;
		}
		if (_delay > 0f)
		{
			_delay -= dt;
			if (_delay > 0f)
			{
				return false;
			}
			dt = -_delay;
			_delay = 0f;
		}
		if (!_started)
		{
			_started = true;
			_from = _begin != null ? _begin() : Vector3.zero;
			if (_speed > 0f)
			{
				_time = (_to - _from).magnitude / _speed;
			}
			_onStart?.Invoke();
		}
		_elapsed += dt;
		float ratio = _time <= 0f ? 1f : Mathf.Clamp01(_elapsed / _time);
		float eased = Ease(_ease, _reverse ? 1f - ratio : ratio);
		Vector3 value = Vector3.LerpUnclamped(_from, _to, eased);
		_apply?.Invoke(value);
		_onUpdate?.Invoke(value.x);
		if (ratio < 1f)
		{
			return false;
		}
		if (_loopCount < 0 || _loopCount > 1)
		{
			if (_loopCount > 1)
			{
				_loopCount--;
			}
			_elapsed = 0f;
			if (_pingPong)
			{
				_reverse = !_reverse;
			}
			return false;
		}
		_done = true;
		_onComplete?.Invoke();
		return true;
	}

	private static float Ease(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeInCirc:
				return 1f - (float)Math.Sqrt(1f - t * t);
			case LeanTweenType.easeOutCirc:
				return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
			case LeanTweenType.easeInOutCirc:
				return t < 0.5f
					? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
					: ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
			case LeanTweenType.easeOutBack:
				t -= 1f;
				return t * t * (2.70158f * t + 1.70158f) + 1f;
			case LeanTweenType.easeShake:
				return t >= 1f ? 0f : (float)Math.Sin(2.0 * Math.PI * t);
			default:
				return t;
		}
	}
}

public static class LeanTween
{
	/// <summary>
	/// This list has no size limit, unlike LeanTween, which works from a fixed pool of tweens whose
	/// size init sets.
	/// </summary>
	private static readonly List<LTDescr> _tweens = new List<LTDescr>();
	private static int _nextId;
	private static LeanTweenRunner _runner;

	// Number of tweens still running (for tests).

	public static LTDescr alpha(RectTransform rectTrans, float to, float time)
	{
		return alpha(rectTrans.gameObject, to, time);
	}

	// Fades the Graphics of the object and its children.
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		return Push(gameObject, new Vector3(to, 0f, 0f), time, () =>
		{
			Graphic g = gameObject.GetComponentInChildren<Graphic>(true);
			return new Vector3(g != null ? g.color.a : 1f, 0f, 0f);
		}, v =>
		{
			foreach (Graphic g in gameObject.GetComponentsInChildren<Graphic>(true))
			{
				Color c = g.color;
				c.a = v.x;
				g.color = c;
			}
		});
	}

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		return Push(canvasGroup.gameObject, new Vector3(to, 0f, 0f), time,
			() => new Vector3(canvasGroup.alpha, 0f, 0f), v => canvasGroup.alpha = v.x);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return scale(gameObject.transform, to, time);
	}

	public static LTDescr scale(Transform trans, Vector3 to, float time)
	{
		return Push(trans.gameObject, to, time, () => trans.localScale, v => trans.localScale = v);
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform trans = gameObject.transform;
		return Push(gameObject, to, time, () => trans.position, v => trans.position = v);
	}

	public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
	{
		return Push(rectTrans.gameObject, to, time, () => rectTrans.anchoredPosition3D, v => rectTrans.anchoredPosition3D = v);
	}

	public static LTDescr moveX(RectTransform rectTrans, float to, float time)
	{
		return Push(rectTrans.gameObject, new Vector3(to, 0f, 0f), time, () => new Vector3(rectTrans.anchoredPosition.x, 0f, 0f),
			v => rectTrans.anchoredPosition = new Vector2(v.x, rectTrans.anchoredPosition.y));
	}

	public static LTDescr moveY(RectTransform rectTrans, float to, float time)
	{
		return Push(rectTrans.gameObject, new Vector3(to, 0f, 0f), time, () => new Vector3(rectTrans.anchoredPosition.y, 0f, 0f),
			v => rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, v.x));
	}

	// Turns the rect by `to` degrees around its Z axis.
	public static LTDescr rotate(RectTransform rectTrans, float to, float time)
	{
		Vector3 start = Vector3.zero;
		return Push(rectTrans.gameObject, new Vector3(to, 0f, 0f), time, () =>
		{
			start = rectTrans.localEulerAngles;
			return Vector3.zero;
		}, v => rectTrans.localEulerAngles = start + new Vector3(0f, 0f, v.x));
	}

	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		Transform trans = gameObject.transform;
		return Push(gameObject, to, time, () => trans.localEulerAngles, v => trans.localEulerAngles = v);
	}

	public static LTDescr size(RectTransform rectTrans, Vector2 to, float time)
	{
		return Push(rectTrans.gameObject, to, time, () => rectTrans.sizeDelta, v => rectTrans.sizeDelta = v);
	}

	public static LTDescr value(GameObject gameObject, float from, float to, float time)
	{
		return Push(gameObject, new Vector3(to, 0f, 0f), time, () => new Vector3(from, 0f, 0f), null);
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		LTDescr d = Push(null, Vector3.zero, 0f, null, null);
		d._delay = delayTime;
		d._onComplete = callback;
		return d;
	}

	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		LTDescr d = delayedCall(delayTime, callback);
		d._target = gameObject;
		d._hasTarget = true;
		return d;
	}

	public static LTDescr descr(int uniqueId)
	{
		return _tweens.Find(t => t.id == uniqueId && !t._done);
	}

	public static void cancel(GameObject gameObject)
	{
		cancel(gameObject, false);
	}

	// Stops the object's tweens; with callOnComplete their completion callbacks run.
	public static void cancel(GameObject gameObject, bool callOnComplete)
	{
		foreach (LTDescr t in _tweens.ToArray())
		{
			if (!t._done && t._hasTarget && ReferenceEquals(t._target, gameObject))
			{
				Stop(t, callOnComplete);
			}
		}
	}

	public static void cancel(int uniqueId)
	{
		cancel(uniqueId, false);
	}

	public static void cancel(int uniqueId, bool callOnComplete)
	{
		LTDescr t = descr(uniqueId);
		if (t != null)
		{
			Stop(t, callOnComplete);
		}
	}

	private static void Stop(LTDescr t, bool callOnComplete)
	{
		t._done = true;
		_tweens.Remove(t);
		if (callOnComplete)
		{
			t._onComplete?.Invoke();
		}
	}

	private static LTDescr Push(GameObject target, Vector3 to, float time, Func<Vector3> begin, Action<Vector3> apply)
	{
		if (_runner == null)
		{
			GameObject go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			_runner = go.AddComponent<LeanTweenRunner>();
		}
		LTDescr d = new LTDescr
		{
			id = ++_nextId,
			_target = target,
			_hasTarget = target != null,
			_to = to,
			_time = time,
			_begin = begin,
			_apply = apply
		};
		_tweens.Add(d);
		return d;
	}

	internal static void Clear()
	{
		_tweens.Clear();
	}

	internal static void Update(float dt)
	{
		_tweens.RemoveAll(t => t._done);
		foreach (LTDescr t in _tweens.ToArray())
		{
			if (!t._done && t.Step(dt))
			{
				t._done = true;
			}
		}
		_tweens.RemoveAll(t => t._done);
	}
}

internal class LeanTweenRunner : MonoBehaviour
{
	private void Update()
	{
		LeanTween.Update(Time.deltaTime);
	}

	// The runner goes only when the world is reset; its tweens go with it.
	private void OnDestroy()
	{
		LeanTween.Clear();
	}
}
