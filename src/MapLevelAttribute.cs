/*
 * Empty PropertyAttribute subclass that marks fields and carries no data.
 */
using UnityEngine;

public class MapLevelAttribute : PropertyAttribute
{
}
