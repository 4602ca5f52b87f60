// Double-ended queue for the state sequencers: a ring buffer that grows as needed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MIMELIO.Gameplay
{
	public class Deque<T> : IEnumerable<T>
	{
		/// <summary>
		/// The _count items run from _head onward, wrapping past the last slot to slot 0; the array
		/// starts at 8 slots and only ever doubles.
		/// </summary>
		private T[] _items = new T[8];
		private int _head;
		private int _count;

		public int Count
		{
			get { return _count; }
		}

		public bool IsEmpty
		{
			get { return _count == 0; }
		}

		public void AddFront(T item)
		{
			Grow();
			// Adding the length keeps the index from going negative: _head 0 with 8 slots gives (0
			// - 1 + 8) % 8 = 7, the last slot.
			_head = (_head - 1 + _items.Length) % _items.Length;
			_items[_head] = item;
			_count++;
		}

		public void AddBack(T item)
		{
			Grow();
			_items[(_head + _count) % _items.Length] = item;
			_count++;
		}

		public T RemoveFront()
		{
			if (_count == 0)
			{
				throw new InvalidOperationException("Deque is empty");
			}
			T item = _items[_head];
			// Drops the buffer's reference to the removed item.
			_items[_head] = default(T);
			_head = (_head + 1) % _items.Length;
			_count--;
			return item;
		}

		// The item at position index counted from the front.
		public T Get(int index)
		{
			if (index < 0 || index >= _count)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			return _items[(_head + index) % _items.Length];
		}

		public void Clear()
		{
			Array.Clear(_items, 0, _items.Length);
			_head = 0;
			_count = 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < _count; ++i)
			{
				yield return _items[(_head + i) % _items.Length];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Runs before each write. When full, it copies the items in order into a doubled array
		/// starting at slot 0: head 6 with 8 items (slots 6, 7, 0..5) become slots 0..7 of 16.
		/// </summary>
		private void Grow()
		{
			if (_count < _items.Length)
			{
				return;
			}
			var larger = new T[_items.Length * 2];
			for (int i = 0; i < _count; ++i)
			{
				larger[i] = _items[(_head + i) % _items.Length];
			}
			_items = larger;
			_head = 0;
		}
	}
}
