/*
 * Finds which segment of a connection's polyline lies closest to a clicked point and returns its
 * index i, meaning the segment from ConnectionPath[i] to ConnectionPath[i+1].
 */
using System;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    using Math = System.Math;
    public class GetConnectionSegmentQuery : Query<int>
    {
        public ConnectionViewModel Connection { get; set; }
        public System.Windows.Point ClickPoint { get; set; }

        public override void Execute()
        {
            var minDistance = double.MaxValue;
            // With fewer than two path points the loop never runs and Result is not set.
            for (var i = 0; i < Connection.ConnectionPath.Count - 1; i++)
            {
                var distance = PointToLineDistance(ClickPoint, Connection.ConnectionPath[i], Connection.ConnectionPath[i+1]);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    Result = i;

                }
            }
        }

        private double PointToLineDistance(System.Windows.Point point, System.Windows.Point l1, System.Windows.Point l2)
        {
            // Distance to the infinite line through l1 and l2, not clamped to the segment: the
            // cross-product magnitude divided by the segment length. Example: l1 (0,0), l2 (10,0),
            // point (5,3) gives |10·(0−3) − (0−5)·0| / 10 = 3. Coincident points give NaN or
            // infinity, which never beat minDistance.
            return Math.Abs((l2.X - l1.X) * (l1.Y - point.Y) - (l1.X - point.X) * (l2.Y - l1.Y)) / Math.Sqrt(Math.Pow(l2.X - l1.X, 2) + Math.Pow(l2.Y - l1.Y, 2));
        }
    }
}
