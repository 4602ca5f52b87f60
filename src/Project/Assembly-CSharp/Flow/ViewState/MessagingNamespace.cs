// Declares namespace MIMELIO.Messaging, which the view states in this folder import; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Messaging
{
}
