// A payload sent between host and guests through the Bridge; serialised to JSON and tagged with its MessageId.
namespace MIMELIO.Net.Payload
{
	public interface IPayload
	{
		/// <summary>
		/// Has only a getter, so users of the interface cannot change it.
		/// </summary>
		MessageId MessageId { get; }

		// Index of the player who sent it; the bridge fills it in.
		int PlayerIdx { get; set; }
	}
}
