// A message into the state machines: local UI commands (MIMELIO.Local) and some payloads, dispatched to the current state's HandleMessage.
namespace MIMELIO
{
	public interface IMessage
	{
	}
}
