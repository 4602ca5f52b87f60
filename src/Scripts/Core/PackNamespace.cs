// Declares namespace MIMELIO.UI.Pack, which AssetBundleWrangler.cs imports; nothing in the game is declared in it yet, so it holds no types.
namespace MIMELIO.UI.Pack
{
}
