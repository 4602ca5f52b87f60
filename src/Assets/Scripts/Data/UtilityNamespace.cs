// Declares namespace MIMELIO.Utility, which Options.cs imports; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Utility
{
}
