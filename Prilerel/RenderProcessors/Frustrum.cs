using Microsoft.Xna.Framework;

namespace Prilerel.RenderProcessors
{
    /// <summary>
    /// The view frustum of a view-projection matrix, kept for culling. The camera's view matrix
    /// is built at the origin, so boxes and spheres are tested camera-relative (world position
    /// minus camera position).
    /// </summary>
    public class Frustrum
    {
        public enum CullResult
        {
            Outside = 0,
            TotallyOutside = Outside,
            OUTSIDE = Outside,
            Intersecting = 1,
            Inside = 2,
        }

        private BoundingFrustum _frustum = new BoundingFrustum(Matrix.Identity);

        public void Update(ref Matrix viewProjection)
        {
            _frustum.Matrix = viewProjection;
        }

        public CullResult CullTest(BoundingBox box)
        {
            return ToCullResult(_frustum.Contains(box));
        }

        public CullResult CullTest(Vector3 center, float radius)
        {
            return ToCullResult(_frustum.Contains(new BoundingSphere(center, radius)));
        }

        private static CullResult ToCullResult(ContainmentType containment)
        {
            switch (containment)
            {
                case ContainmentType.Disjoint:
                    return CullResult.Outside;
                case ContainmentType.Contains:
                    return CullResult.Inside;
                default:
                    return CullResult.Intersecting;
            }
        }
    }
}
