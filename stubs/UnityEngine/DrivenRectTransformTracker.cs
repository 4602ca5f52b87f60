// Stand-in for UnityEngine.DrivenRectTransformTracker and DrivenTransformProperties (Unity engine): editor-only bookkeeping, so a no-op.
using System;

namespace UnityEngine
{
	[Flags]
	public enum DrivenTransformProperties
	{
		None = 0,
		SizeDeltaX = 4096,
		SizeDeltaY = 8192
	}

	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
		{
		}

		public void Clear()
		{
		}
	}
}
