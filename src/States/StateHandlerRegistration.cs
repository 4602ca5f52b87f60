// this.RegisterHandlers() with no argument: registers the HandleMessage methods of the state's own (runtime) class.
using System.Reflection;

namespace MIMELIO.Gameplay
{
	public static class StateHandlerRegistration
	{
		public static void RegisterHandlers<T>(this State<T> node) where T : State<T>
		{
			MethodInfo register = typeof(State<T>).GetMethod("RegisterHandlers", BindingFlags.Instance | BindingFlags.Public);
			register.MakeGenericMethod(node.GetType()).Invoke(node, new object[] { node });
		}
	}
}
