/*
 * Three-axis counterpart of the two-axis camera man: optional nullable limits on X, Y and Z
 * replace the matching coordinates of the bounds computed from the data. Every setter stores its
 * limits and then calls OnPossibleRecommendationChange. That call recomputes the union of item
 * ranges, clips it here in EnforceUserLimits, and notifies subscribers if the result moved. Limits
 * left null keep the data-driven value for that side.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class CameraMan3<TX, TY, TZ> : CameraMan<V3<TX, TY, TZ>> where TX : struct, IReal<TX> where TY : struct, IReal<TY> where TZ : struct, IReal<TZ>
    {
        /// <summary>
        /// Null means no limit on that side; each is written only by the setters below.
        /// </summary>
        public TX? MinX { get; private set; }
        public TX? MaxX { get; private set; }
        public TY? MinY { get; private set; }
        public TY? MaxY { get; private set; }
        public TZ? MinZ { get; private set; }
        public TZ? MaxZ { get; private set; }

        /// <summary>
        /// Replaces all six limits at once with one notification; passing null for any of them
        /// clears that limit.
        /// </summary>
        public void SetMinMax(TX? minX, TX? maxX, TY? minY, TY? maxY, TZ? minZ, TZ? maxZ, IResetWaiter waiter = null)
        {
            
            MinX = minX;
            MaxX = maxX;

            MinY = minY;
            MaxY = maxY;

            MinZ = minZ;
            MaxZ = maxZ;

            OnPossibleRecommendationChange(waiter);
        }

        /// <summary>
        /// Pair setters change both ends of one axis with a single notification.
        /// </summary>
        public void SetMinMaxX(TX? min, TX? max, IResetWaiter waiter = null)
        {
            MinX = min;
            MaxX = max;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMinMaxY(TY? min, TY? max, IResetWaiter waiter = null)
        {
            MinY = min;
            MaxY = max;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMinMaxZ(TZ? min, TZ? max, IResetWaiter waiter = null)
        {
            MinZ = min;
            MaxZ = max;
            OnPossibleRecommendationChange(waiter);
        }

        /// <summary>
        /// Single-end setters each trigger their own recomputation, so setting MinX and then MaxX
        /// this way can raise RecommendationUpdated twice.
        /// </summary>
        public void SetMinX(TX? value, IResetWaiter waiter = null)
        {
            MinX = value;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMaxX(TX? value, IResetWaiter waiter = null)
        {
            MaxX = value;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMinY(TY? value, IResetWaiter waiter = null)
        {
            MinY = value;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMaxY(TY? value, IResetWaiter waiter = null)
        {
            MaxY = value;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMinZ(TZ? value, IResetWaiter waiter = null)
        {
            MinZ = value;
            OnPossibleRecommendationChange(waiter);
        }

        public void SetMaxZ(TZ? value, IResetWaiter waiter = null)
        {
            MaxZ = value;
            OnPossibleRecommendationChange(waiter);
        }

        /// <summary>
        /// Items may be null, in which case the base starts with an empty item set.
        /// </summary>
        public CameraMan3(IEnumerable<IPhysicalSyncable<V3<TX, TY, TZ>>> items = null) : base(items) { }

        public override Bounds<V3<TX, TY, TZ>> EnforceUserLimits(Bounds<V3<TX, TY, TZ>> bounds)
        {
            // Null input, meaning nothing to bound, is returned as null.
            if (bounds == null)
            {
                return null;
            }

            // Corners start at the computed values; for example computed Z from -1 to 4 with MinZ
            // null and MaxZ 3 ends as Z from -1 to 3.
            V3<TX, TY, TZ> startOut = bounds.MinValue;
            V3<TX, TY, TZ> endOut = bounds.MaxValue;
            
            if (MinX.HasValue)
            {
                startOut.X = MinX.Value;
            }
            if (MaxX.HasValue)
            {
                endOut.X = MaxX.Value;
            }
            if (MinY.HasValue)
            {
                startOut.Y = MinY.Value;
            }
            if (MaxY.HasValue)
            {
                endOut.Y = MaxY.Value;
            }

            if (MinZ.HasValue)
            {
                startOut.Z = MinZ.Value;
            }
            if (MaxZ.HasValue)
            {
                endOut.Z = MaxZ.Value;
            }

            // The clipped corners form a new Bounds that is returned to the recomputation.
            bounds = new Bounds<V3<TX, TY, TZ>>(startOut, endOut);
            return bounds;
        }
    }
}
