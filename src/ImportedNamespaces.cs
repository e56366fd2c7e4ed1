// Namespaces that state files import but take nothing from (the game's analytics and progress code that lived there
// is not part of this source): declared empty so the `using` lines compile.
namespace Analytics
{
}

namespace Progress
{
}
