/*
 * Wraps one GPU occlusion query per object to decide, frame by frame, whether to draw it. Begin is
 * called before drawing: a true result means draw, and End closes any query Begin opened. While a
 * query is pending the object is drawn. A finished query with zero pixels marks the object hidden
 * and skipped for the next 30 Begin calls before it is tested again. Static counters shared by all
 * instances limit retests per frame, and FrameReset refills them once per frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Primitive {
    public class OcclusionQueryManager {

        /// <summary>
        /// Retests still allowed this frame, refilled to CountResetPerFrame by FrameReset.
        /// </summary>
        protected static int CountResetThisFrame = 0;
        protected static int CountResetPerFrame = 10;
        public static int RenderedThisFrame = 0;

        public OcclusionQuery _oQuery;
        private bool _isBlocked = false;
        private bool _inFlight = false;     // query issued, but not complete yet
        private bool _issuedThisFrame = false;
        private int _frameDelay = 0;    // if currently blocked by geometry, check again after a delay to see if still blocked

        public static void FrameReset()
        {
            CountResetThisFrame = CountResetPerFrame;
            RenderedThisFrame = 0;
        }

        public OcclusionQueryManager(GraphicsDevice device) {
            _oQuery = new OcclusionQuery(device);
        }

        public bool Begin() {
            if (_inFlight) {
                if (_oQuery.IsComplete) {
                    _isBlocked = _oQuery.PixelCount == 0;
                    _inFlight = false;
                    // A result restarts the 30-call wait whatever the outcome.
                    _frameDelay = 30;
                    return !_isBlocked;
                }
                return true;
            }

            if (_isBlocked) {
                // When the wait runs out, a new query is issued and the object is drawn. If retest
                // budget remains, it is spent and the wait is restarted.
                if (_frameDelay == 0) {
                    if (CountResetThisFrame > 0) {
                        _inFlight = true;
                        CountResetThisFrame--;
                        _frameDelay = 30;
                    }
                } else {
                    _frameDelay--;
                    return false;
                }
            }

            _oQuery.Begin();
            _issuedThisFrame = true;
            _inFlight = true;
            return true;
        }

        /// <summary>
        /// Only closes a query that Begin opened this frame, so calls made while one is pending or
        /// while the object is skipped do nothing.
        /// </summary>
        public void End() {
            if (_issuedThisFrame) {
                _oQuery.End();
                _issuedThisFrame = false;
            }
        }
    }
}
