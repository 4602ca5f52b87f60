// How long a card effect lasts; the code names no value of it yet.
namespace MIMELIO.Gameplay.CardEffect
{
    public enum EffectDuration
    {
    }
}
