// Declares namespace MIMELIO.Gameplay.Logic, which ViewStateNode.cs imports; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Gameplay.Logic
{
}
