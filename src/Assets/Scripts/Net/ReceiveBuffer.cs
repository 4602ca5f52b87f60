/*
 * A fixed-capacity circular byte queue. Write copies bytes in at writePosition, and Peek copies
 * them out from readPosition; each splits its copy in two when it passes the array's end. Skip
 * drops bytes by moving readPosition forward, and Read is Peek followed by Skip. Length counts
 * unread bytes, so writePosition equals (readPosition + Length) mod Capacity.
 */
using System;

namespace MIMELIO.Net
{
	public class ReceiveBuffer
	{
		private byte[] buffer;
		private int readPosition;
		private int writePosition;

		public ReceiveBuffer(int capacity)
		{
			buffer = new byte[capacity];
			Capacity = capacity;
			readPosition = 0;
			writePosition = 0;
			Length = 0;
		}

		public int Capacity { get; private set; }

		public int Length { get; private set; }

		public byte[] Peek(int count)
		{
			if (count <= 0) return null;
			if (count > Length) count = Length;
			
			byte[] arr = new byte[count];
			// This is the number of bytes that can be copied before the array's end. Example: with
			// Capacity 8, readPosition 6 and count 5, 2 bytes come from indexes 6–7 and then 3
			// from indexes 0–2.
			int numberOfBytesAtEnd = Math.Min(Capacity - readPosition, count);
			Array.Copy(buffer, readPosition, arr, 0, numberOfBytesAtEnd);
			if (numberOfBytesAtEnd < count)
			{
				Array.Copy(buffer, 0, arr, numberOfBytesAtEnd, count - numberOfBytesAtEnd);
			}

			return arr;
		}

		public int Peek(byte[] output)
		{
			int count = output.Length;
			if (count <= 0) return 0;
			if (count > Length) count = Length;

			int numberOfBytesAtEnd = Math.Min(Capacity - readPosition, count);
			Array.Copy(buffer, readPosition, output, 0, numberOfBytesAtEnd);
			if (numberOfBytesAtEnd < count)
			{
				Array.Copy(buffer, 0, output, numberOfBytesAtEnd, count - numberOfBytesAtEnd);
			}

			return count;
		}

		public void Skip(int count)
		{
			if (count <= 0) return;
			if (count > Length) count = Length;

			Length -= count;
			readPosition += count;
			if (readPosition >= Capacity) readPosition -= Capacity;
		}

		public byte[] Read(int count)
		{
			// Peek returns null when count <= 0, so it becomes an empty array and Skip(0) does
			// nothing.
			byte[] arr = Peek(count) ?? new byte[0];
			Skip(arr.Length);
			return arr;
		}

		public void Write(byte[] source, int offset, int count)
		{
			// Throws rather than overwrite unread data. Both checks run before any byte is copied,
			// so a rejected write changes nothing.
			if (Length + count > Capacity) throw new ArgumentOutOfRangeException("count", "Write would exceed buffer capacity.");
			if (source.Length - offset < count) throw new ArgumentOutOfRangeException("count", "Write would read past end of source array");
			
			int numberOfBytesAtEnd = Math.Min(Capacity - writePosition, count);
			Array.Copy(source, offset, buffer, writePosition, numberOfBytesAtEnd);
			if (numberOfBytesAtEnd < count) 
			{
				Array.Copy(source, offset + numberOfBytesAtEnd, buffer, 0, count - numberOfBytesAtEnd);
			}
			
			writePosition += count;
			if (writePosition >= Capacity)
			{
				writePosition -= Capacity;
			}

			Length += count;
		}
	}
}
