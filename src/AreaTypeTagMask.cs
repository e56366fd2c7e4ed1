/*
 * Empty Unity property attribute marking int fields as AreaTypeTag bit masks.
 */
using UnityEngine;

public class AreaTypeTagMask : PropertyAttribute
{
    public AreaTypeTagMask()
    {
    }
}
