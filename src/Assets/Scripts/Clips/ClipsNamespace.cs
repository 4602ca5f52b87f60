// Declares namespace MIMELIO.Clips, which SelectActionTargetAndAdjacent.cs imports; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Clips
{
}
