// Namespaces that files import but take nothing from (cTween, TouchScript, Fabric, BestHTTP's JSON, nmd, ReferenceManagerExtensions):
// declared empty so the `using` lines compile.
namespace cTween
{
}

namespace TouchScript.Gestures
{
}

namespace Fabric
{
}

namespace BestHTTP.JSON
{
}

namespace nmd
{
}

namespace ReferenceManagerExtensions.Runtime
{
}
