// Namespaces that generation files import but take nothing from (the game's text, tutorial and editor code
// that lived there is not part of this source): declared empty so the `using` lines compile.
namespace Generation.Text
{
}

namespace Generation.Tutorial
{
}

namespace Assets.Scripts.Editor
{
}
