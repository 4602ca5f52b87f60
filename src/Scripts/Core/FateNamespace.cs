// Declares namespace MIMELIO.Fate, which AssetBundleWrangler.cs imports; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.Fate
{
}
