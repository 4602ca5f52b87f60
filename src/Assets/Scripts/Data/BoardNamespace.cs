// Declares namespace MIMELIO.UI.Board, which Options.cs imports; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.UI.Board
{
}
