// Stand-in for MasterAudio's [SoundGroup] field attribute (the plug-in is not available here). Global, so files without
// `using DarkTonic.MasterAudio` find it too.
using UnityEngine;

public class SoundGroupAttribute : PropertyAttribute
{
}
