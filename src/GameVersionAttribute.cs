using UnityEngine;

// Inspector hint for a game version number field.
public class GameVersionAttribute : PropertyAttribute
{
}
