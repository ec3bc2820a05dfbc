/*
 * Two-axis camera man whose optional per-axis limits override the bounds computed from the data.
 * Each setter stores one or more nullable limits and then calls OnPossibleRecommendationChange,
 * which recomputes and clips the result through EnforceUserLimits. A null limit leaves that side
 * as computed.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class CameraMan2<TX, TY> : CameraMan<V2<TX, TY>> where TX : struct, IReal<TX> where TY : struct, IReal<TY>
    {
        /// <summary>
        /// Null means no limit on that side; these change only through the setters below, and each
        /// change triggers a recomputation.
        /// </summary>
        public TX? MinX { get; private set; }
        public TX? MaxX { get; private set; }
        public TY? MinY { get; private set; }
        public TY? MaxY { get; private set; }

        /// <summary>
        /// Sets all four limits with a single notification, unlike calling the per-axis setters in
        /// turn; the waiter is forwarded to the change handling.
        /// </summary>
        public void SetMinMax(TX? minX, TX? maxX, TY? minY, TY? maxY, IResetWaiter waiter = null)
        {
            
            MinX = minX;
            MaxX = maxX;
            
            MinY = minY;
            MaxY = maxY;
            OnPossibleRecommendationChange(waiter);
        }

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

        /// <summary>
        /// Single-end setters each trigger their own recomputation and possible
        /// RecommendationUpdated event.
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
        //--------------- constructor ---------------//

        TypeFactory<TX, TY> _Factory = new TypeFactory<TX, TY>();

        public CameraMan2(IEnumerable<IPhysicalSyncable<V2<TX, TY>>> items = null) : base(items) { }

        public override Bounds<V2<TX, TY>> EnforceUserLimits(Bounds<V2<TX, TY>> bounds)
        {
            // Null input, meaning nothing to bound, passes through unchanged.
            if(bounds == null)
            {
                return null;
            }

            // Starts from the computed corners and replaces only the coordinates that have a
            // limit; for example computed X from 0 to 10 with MinX 2 and MaxX null gives X from 2
            // to 10.
            V2<TX, TY> startOut = bounds.MinValue;
            V2<TX, TY> endOut = bounds.MaxValue;

            if(MinX.HasValue)
            {
                startOut.X = MinX.Value;
            }
            if (MaxX.HasValue)
            {
                endOut.X = MaxX.Value;
            }
            if(MinY.HasValue)
            {
                startOut.Y = MinY.Value;
            }
            if (MaxY.HasValue)
            {
                endOut.Y = MaxY.Value;
            }

            // A fresh Bounds is built from the adjusted corners and returned.
            bounds = new Bounds<V2<TX, TY>>(startOut, endOut);
            return bounds;
        }
    }
}
