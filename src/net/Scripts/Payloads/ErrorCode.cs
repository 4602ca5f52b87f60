// Error code carried (as an int) by the Error payload; the code names no values yet.
namespace MIMELIO.Net.Payload
{
    public enum ErrorCode
    {
    }
}
