using SkiaSharp;
using System;
using System.Threading;

namespace JALTETOR.ViewModels
{
    /// <summary>
    /// Class is used to change to SKBitmap without blocking the reading started from SKCanvasView
    /// Swap function is used for swapping the SKBitmaps inside a critical section
    /// </summary>
    public class DoubleBuffer2D : IDisposable
    {
        #region ---------- Fields, Constructors, Properties ----------

        SKBitmap _current;
        SKBitmap _next;
        /// <summary>
        /// One permit guards the bitmap pair. Readers call Wait and Release around drawing Current.
        /// </summary>
        private readonly SemaphoreSlim _lockCurrentSemaphore = new SemaphoreSlim(1);

        public string InformationText { get; set; } = string.Empty;

        public DoubleBuffer2D()
        {
            _current = new SKBitmap();
            _next = new SKBitmap();
        }
        #endregion  // Fields, Constructors, Properties

        #region ---------- Properties ----------

        public SKBitmap Current =>
            // return the current image used to rendering
            _current;

        #endregion  // Properties

        #region ---------- Methods ----------

        /// <summary>
        /// Swaps the displayed and spare bitmaps. The swap is skipped, not waited for, while
        /// another thread holds the lock.
        /// </summary>
        public void Swap()
        {
            // The count check and the following Wait are not atomic, so Wait may still block
            // briefly.
            if (_lockCurrentSemaphore.CurrentCount == 0)        //is another thread inside the semaphore?
                return;                                         //return if yes
            try
            {
                Wait();                             // enter critical section

                var tmp = _current;
                Interlocked.Exchange(ref _current, _next);
                _next = tmp;
            }
            finally
            {
                Release();                          // leave critical section
            }
        }

        public void Dispose()
        {
            // Frees both bitmaps' native pixel memory and the semaphore.
            _current.Dispose();
            _next.Dispose();
            _lockCurrentSemaphore.Dispose();
        }
        #endregion // Methods

        #region ---------- Utility Methods ----------

        public void Wait()
        {
            _lockCurrentSemaphore.Wait();
        }

        public void Release()
        {
            _lockCurrentSemaphore.Release();
        }
        #endregion
    }
}
