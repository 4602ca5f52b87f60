// Declares namespace MIMELIO.Customer, which GameCenterAchievements.cs and GooglePlayAchievements.cs import; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Customer
{
}
