// The type of a target card (0 to 3 index the target card prefabs and GameLog colours), then the combinations an effect may ask for.
namespace MIMELIO
{
    public enum TargetType
    {
        Advantage = 0,
        Case = 1,
        Foe = 2,
        Obstacle = 3,
        CaseOrFoe = 4,
        AdvantageOrObstacle = 5,
        Any = 6,
        Enemy = Foe,
        Neutral = Advantage,
        Home = Advantage,
        Count = 4
    }
}
