using System.Collections.Generic;
using Generation;
using UnityEngine;

// Keys are placed like the other pickups and carry their id, by which the level remembers collected keys.
public partial class SegmentView {
    void AddKeys(IList<KeyPoint> keys, string parentName, GameObject prefab) {
        foreach (KeyPoint key in keys) {
            if (InsideNullZone(key.providerPoint)) {
                continue;
            }
            GameObject keyObject = CreateObject(prefab, (Vector3)key.providerPoint.position + Vector3.back * 0.5f, true);
            AbstractCollectible collectible = keyObject.GetComponent<AbstractCollectible>();
            if (collectible != null) {
                collectible.id = key.id;
            }
        }
    }
}
