/*
 * Lets any thread queue a graphics resource under a lock, and disposes and empties the queue when
 * VideoThread_DisposeResource is called.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel
{
    public class GraphicsResourceDisposer
    {
        public static List<GraphicsResource> _videoThreadDisposeList = new List<GraphicsResource>();

        public static void VideoThread_DisposeResource()
        {
            // The count is read before locking so an empty queue is skipped without taking the
            // lock.
            if (_videoThreadDisposeList.Count > 0)
            {
                lock (_videoThreadDisposeList)
                {
                    foreach (var gr in _videoThreadDisposeList)
                    {
                        gr.Dispose();
                    }
                    _videoThreadDisposeList.Clear();
                }
            }
        }

        public static void DisposeGraphicsResource(GraphicsResource gr)
        {
            lock(_videoThreadDisposeList)
                _videoThreadDisposeList.Add(gr);
        }
    }
}
