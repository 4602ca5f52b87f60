// Stand-in for UnityEngine.AsyncOperation (Unity engine): a yieldable operation that coroutines wait on until it is done.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> _completed;
		private bool _done;

		public bool isDone
		{
			get
			{
				if (!_done)
				{
					Poll();
				}
				return _done;
			}
		}

		public float progress => isDone ? 1f : 0f;
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		// As in Unity, a handler added once the operation is done is called at once.
		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
				{
					value?.Invoke(this);
				}
				else
				{
					_completed += value;
				}
			}
			remove
			{
				_completed -= value;
			}
		}

		internal override bool KeepWaiting => !isDone;

		// Operations that wait on something (a web request) look at it here and call Complete when it has finished.
		internal virtual void Poll()
		{
		}

		internal void Complete()
		{
			if (_done)
			{
				return;
			}
			_done = true;
			Action<AsyncOperation> handlers = _completed;
			_completed = null;
			handlers?.Invoke(this);
		}
	}
}
