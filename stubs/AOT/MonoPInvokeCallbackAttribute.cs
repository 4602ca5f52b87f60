// Stand-in for AOT.MonoPInvokeCallbackAttribute (Unity/Mono AOT): marks native callbacks; the game only imports the namespace.
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type)
		{
		}
	}
}
