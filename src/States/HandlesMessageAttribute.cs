// Marks a state's public HandleMessage(T message) method as a handler; State.RegisterHandlers registers every such method by its parameter type.
using System;

namespace MIMELIO.Gameplay
{
	/// <summary>
	/// An overriding HandleMessage does not inherit this mark, so it needs its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public sealed class HandlesMessageAttribute : Attribute
	{
	}
}
