/*
 * Holds the poison sprayers placed in one segment, exposing them as sprayer records with their
 * surface vertex and, through Points, as the provider point inside each one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
    public class PoisonSprayerData : IProviderData, IPointData {
        /// <summary>
        /// This colour is static and shared by every instance.
        /// </summary>
        public static Color color = Color.magenta;
        public PoisonSprayerData() {
            points = new List<PoisonSprayerPoint>();
        }

        public IList<PoisonSprayerPoint> points { get; private set; }
        public void AddPoisonSprayer(PoisonSprayerPoint poisonSprayer) {
            points.Add(poisonSprayer);
        }
        public void DebugDraw() {
            foreach (var point in points) {
                DebugUtils.DrawCross(point.surfaceVertex.point, color, 2);
            }
        }

        public IEnumerable<ProviderPoint> Points {
            get {
                return GetPoints();
            }
        }

        /// <summary>
        /// The iterator is lazy, so sprayers added after Points is read still appear when it is
        /// enumerated.
        /// </summary>
        private IEnumerable<ProviderPoint> GetPoints() {
            foreach (var point in points)
                yield return point.providerPoint;
        }
    }
}
