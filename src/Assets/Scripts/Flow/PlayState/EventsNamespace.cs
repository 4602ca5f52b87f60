// Declares namespace MIMELIO.Events, which PlayInnerDemon, PlayTheWays, PlayTimelyAssist and PreGamePlanning import; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Events
{
}
