using System.Collections.Generic;

namespace JALTETOR.Utils.Datatypes
{
    /// <summary>
    /// Buffers passed between a calculating and a rendering thread: free buffers wait in a pool,
    /// the calculation takes one, fills it and sets it as the render buffer, the renderer takes
    /// that and gives it back to the pool. Thread-safe.
    /// </summary>
    public class RenderMultiBuffer<T> where T : class
    {
        private readonly object _lock = new object();
        private readonly Queue<T> _free = new Queue<T>();
        private T _pending;

        /// <summary>Gives a buffer back to the pool; null is ignored.</summary>
        public void Enqueue(T buffer)
        {
            if (buffer == null) return;
            lock (_lock) _free.Enqueue(buffer);
        }

        /// <summary>
        /// A free buffer to fill; when the pool is empty the frame still waiting for the renderer is
        /// taken back (it is dropped).
        /// </summary>
        public T GetCalculationBuffer()
        {
            lock (_lock)
            {
                if (_free.Count > 0) return _free.Dequeue();
                var pending = _pending;
                _pending = null;
                return pending;
            }
        }

        /// <summary>Hands a filled buffer to the renderer; a frame it has not taken yet goes back to the pool.</summary>
        public void SetRenderBuffer(T buffer)
        {
            lock (_lock)
            {
                if (_pending != null) _free.Enqueue(_pending);
                _pending = buffer;
            }
        }

        /// <summary>The buffer to render, or null when no new one is waiting.</summary>
        public T GetRenderBuffer()
        {
            lock (_lock)
            {
                var pending = _pending;
                _pending = null;
                return pending;
            }
        }
    }
}
