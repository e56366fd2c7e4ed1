/*
 * Holds a segment's coins sorted by x, together with the lane count, and exposes their positions
 * as ProviderPoints through IPointData.
 */
using System;
using System.Collections.Generic;

namespace Generation
{
    public class CoinData : IPointData
    {
        public static UnityEngine.Color color = UnityEngine.Color.yellow;
        public int lanes;
        public List<Coin> coins;
        public CoinData(List<Coin> coins, int lanes)
        {
            this.coins = coins;
            // The comparator returns the sign of the x difference, so equal x compares equal; the
            // caller's list is the same object and is sorted in place.
            coins.Sort((coin1, coin2) =>
            {
                return UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Sign(coin1.pos.position.x - coin2.pos.position.x));
            });
            this.lanes = lanes;
        }

        public void DebugDraw()
        {
            foreach (Coin c in coins)
            {
                DebugUtils.DrawCross(c.pos.position, color, 0.5f);
            }
        }

        public IEnumerable<ProviderPoint> Points
        {
            get
            {
                return GetPoints();
            }
        }

        /// <summary>
        /// The iterator runs lazily, so each enumeration of Points reflects the coins list as it is
        /// at that moment.
        /// </summary>
        private IEnumerable<ProviderPoint> GetPoints()
        {
            foreach (var c in coins)
            {
                yield return c.pos;
            }
        }
        public struct Coin
        {
            public ProviderPoint pos;
            public Coin(ProviderPoint pos)
            {
                this.pos = pos;
            }
        }
    }
}
