/*
 * Base for goal trackers. Create builds the subclass for a goal definition. Each subclass reports
 * its item as a band-aid type, which the base maps once, on first query, to either a collectible
 * or a hazard type so that collection and hazard events can be routed to it. Event hooks default
 * to doing nothing, and fulfillment defaults to a completed status.
 */
using UnityEngine;

namespace State
{
    public abstract class GoalTracker
    {
        public GoalDefinition Definition { get; private set; }

        /// <summary>
        /// Caches the mapping; ItemTracked is read only once, so it must not change after the first
        /// query.
        /// </summary>
        bool typeStored = false;
        AbstractCollectible.Type? collectibleTracked = null;
        Hazard.Type? hazardTracked = null;

        public enum Status
        {
            Incomplete = 0,
            Completed = 1,
            Failed = 2,
            Unknown = 3
        }

        public abstract Status CurrentStatus
        {
            get;
        }

        /// <summary>
        /// Reading this triggers the one-time mapping, so it does not matter whether a collection
        /// or a hazard query comes first.
        /// </summary>
        public AbstractCollectible.Type? CollectibleTracked
        {
            get
            {
                if (!typeStored)
                {
                    StoreType();
                }
                return collectibleTracked;
            }
        }

        /// <summary>
        /// Virtual so a tracker can accept hazard types beyond its mapped one.
        /// </summary>
        public virtual bool IsHazardTracked(Hazard.Type hazardType)
        {
            if (!typeStored)
            {
                StoreType();
            }
            return hazardTracked == hazardType;
        }

        /// <summary>
        /// Each listed band-aid type sets exactly one of the two fields; types not listed, or a
        /// null item, leave both null, so the base checks match nothing.
        /// </summary>
        private void StoreType()
        {
            typeStored = true;
            BandAidType? itemTracked = ItemTracked;
            if (itemTracked.HasValue)
            {
                switch (itemTracked.Value)
                {
                    // Energy, Boost, Balloon, Shield, SlowMotion, Teleport, Coin, Key and
                    // SuperMagnet map to collectibles; the other listed types map to hazards.
                    case BandAidType.Energy:
                        collectibleTracked = AbstractCollectible.Type.Energy;
                        break;
                    case BandAidType.Boost:
                        collectibleTracked = AbstractCollectible.Type.Boost;
                        break;
                    case BandAidType.Bombs:
                        hazardTracked = Hazard.Type.Airbomb;
                        break;
                    case BandAidType.Bush:
                        hazardTracked = Hazard.Type.Bush;
                        break;
                    case BandAidType.Rock:
                        hazardTracked = Hazard.Type.Rock;
                        break;
                    case BandAidType.Poison:
                        hazardTracked = Hazard.Type.Poison;
                        break;
                    case BandAidType.BlackHole:
                        hazardTracked = Hazard.Type.Blackhole;
                        break;
                    case BandAidType.IceCubes:
                        hazardTracked = Hazard.Type.IceCube;
                        break;
                    case BandAidType.Pillar:
                        hazardTracked = Hazard.Type.PillarCube;
                        break;
                    case BandAidType.Balloon:
                        collectibleTracked = AbstractCollectible.Type.Balloon;
                        break;
                    case BandAidType.Shield:
                        collectibleTracked = AbstractCollectible.Type.Shield;
                        break;
                    case BandAidType.SlowMotion:
                        collectibleTracked = AbstractCollectible.Type.SlowMotion;
                        break;
                    case BandAidType.Teleport:
                        collectibleTracked = AbstractCollectible.Type.Teleport;
                        break;
                    case BandAidType.Coin:
                        collectibleTracked = AbstractCollectible.Type.Coin;
                        break;
                    case BandAidType.Key:
                        collectibleTracked = AbstractCollectible.Type.Key;
                        break;
                    case BandAidType.SuperMagnet:
                        collectibleTracked = AbstractCollectible.Type.SuperMagnet;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps each goal type to a tracker; the two collect goals differ only in the required
        /// percent, 100 or 50. An unknown type logs an error and returns null, with Definition left
        /// unset.
        /// </summary>
        public static GoalTracker Create(GoalDefinition definition)
        {
            GoalTracker tracker = null;
            switch (definition.type)
            {
                case GoalType.FinishWithinTime:
                    tracker = new FinishWithinTimeGoalTracker(definition.seconds);
                    break;

                case GoalType.CollectAllItems:
                    tracker = new CollectItemsGoalTracker(definition.itemType, 100);
                    break;

                case GoalType.CollectHalfOfItems:
                    tracker = new CollectItemsGoalTracker(definition.itemType, 50);
                    break;

                case GoalType.AvoidAllItems:
                    tracker = new AvoidAllItemsGoalTracker(definition.itemType);
                    break;

                case GoalType.AvoidAllHazards:
                    tracker = new AvoidAllHazardsGoalTracker();
                    break;

                case GoalType.AvoidGround:
                    tracker = new AvoidGroundGoalTracker();
                    break;

                case GoalType.ReachFinishLine:
                    tracker = new ReachFinishLineGoalTracker();
                    break;
            }

            if (tracker != null)
            {
                tracker.Definition = definition;
            }
            else
            {
                Debug.LogError("Cannot create tracker for unknown goal type " + definition.type);
            }
            return tracker;
        }

        /// <summary>
        /// Subclasses whose status never reads completed override this.
        /// </summary>
        public virtual bool IsGoalFulfilled()
        {
            return CurrentStatus == Status.Completed;
        }

        /// <summary>
        /// These defaults describe a goal with no item: no band-aid type, no counts and no reaction
        /// to events.
        /// </summary>
        public virtual BandAidType? ItemTracked { get { return null; } }

        public virtual void ItemCollected() { }
        public virtual void ItemDestroyed(bool byPlayer) { }
        public virtual int ItemsCollected() { return 0;}
        public virtual int ItemsNeeded() { return 0; }
        /// <summary>
        /// CollectItemsGoalTracker is the only tracker here that returns true.
        /// </summary>
        public virtual bool CollectingTracker() { return false; }

        public virtual void GroundCollision() { }
    }
}
