/*
 * Wraps a WPF WriteableBitmap with a 96 DPI Bgra32 back buffer and draws into that buffer through
 * raw 32-bit pointers, one uint per pixel packed as A<<24 | R<<16 | G<<8 | B. SetPixel,
 * FillRectangle and DrawLine only write memory, so the caller must Lock, call AddDirtyRect on the
 * changed area, then Unlock, or nothing reaches the screen. Clear also marks the whole image dirty
 * itself, so it must run inside a Lock/Unlock pair as well. DrawLineFast repeats the DrawLine
 * algorithm as a static method over any caller-supplied 32-bit buffer.
 */
using System;

using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;

namespace WarpMapMaker2
{
    public class ExtendedBitmap
    {
        /// <summary>
        /// Both axes use 96 DPI, so one device-independent unit equals one pixel; ChangeBitmapSize
        /// relies on this when it compares Width and Height with pixel counts.
        /// </summary>
        private const int DPI = 96;
        private const BitmapPalette BITMAP_PALETTE = null;
        /// <summary>
        /// Bgra32 stores bytes B, G, R, A in memory, which on little-endian hardware reads as the
        /// uint A&lt;&lt;24 | R&lt;&lt;16 | G&lt;&lt;8 | B that every drawing method builds.
        /// </summary>
        readonly PixelFormat PIXEL_FORMAT = PixelFormats.Bgra32;

        public WriteableBitmap Bitmap { get { return this.bitmap; } set { this.bitmap = value; } }
        WriteableBitmap bitmap;


        public ExtendedBitmap(int width, int height)
        {
            this.bitmap = new WriteableBitmap(width, height, DPI, DPI, this.PIXEL_FORMAT, BITMAP_PALETTE);

            // AddDirtyRect is only allowed while the bitmap is locked; marking the full area once
            // makes WPF pick up the new bitmap on its next render.
            this.bitmap.Lock();
            this.bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            this.bitmap.Unlock();
        }

        public void Lock()
        {
            this.bitmap.Lock();
        }

        public void Unlock()
        {
            this.bitmap.Unlock();
        }

        /// <summary>
        /// Builds a new bitmap only when the size differs, so calling it with the current size
        /// keeps the existing pixels. The replacement is not marked dirty here, and anything still
        /// holding the old WriteableBitmap keeps that object until it reads Bitmap again.
        /// </summary>
        public void ChangeBitmapSize(int width, int height)
        {
            if (width != this.bitmap.Width || height != this.bitmap.Height)
                this.bitmap = new WriteableBitmap(width, height, DPI, DPI, this.PIXEL_FORMAT, BITMAP_PALETTE);
        }

        unsafe public void Clear()
        {
            var w = this.bitmap.PixelWidth;
            var h = this.bitmap.PixelHeight;
            // BackBufferStride is in bytes, and shifting by 2 gives 32-bit words: a 1024-pixel
            // Bgra32 row of 4096 bytes gives 1024. Each row is zeroed for the full stride, padding
            // included.
            var backBufferStride = this.bitmap.BackBufferStride >> 2;

            if (backBufferStride <= 0)
                return;

            var pBackBufferStart = (UInt32*)this.bitmap.BackBuffer;

            // Rows are split across threads, and each iteration writes only its own row, so no two
            // threads touch the same word. Zero is transparent black.
            System.Threading.Tasks.Parallel.For(0, h, y =>
            {
                uint* pBackBuffer = pBackBufferStart + backBufferStride * y;

                int x;
                for (x = backBufferStride; x > 0; --x)
                {
                    *pBackBuffer++ = 0;
                }
            });

            // AddDirtyRect throws when the bitmap is unlocked, so callers must hold the lock
            // around Clear.
            this.bitmap.AddDirtyRect(new Int32Rect(0, 0, w, h));
        }

        /// <summary>
        /// あくまでバックバッファに書き出すだけで、反映を自動ではやってくれない。
        /// 
        ///    // 自分でロック
        ///    extendedBitmap.Bitmap.Lock();
        /// 
        ///    // 描画
        ///    extendedBitmap.DrawLine( -1, 100, 100, 100, Colors.White );
        /// 
        ///    // 反映したいとところをAddDirtyRect()して
        ///    //extendedBitmap.Bitmap.AddDirtyRect( new Int32Rect( 0, 100, 100, 1 ) );
        ///    // それか全部反映でも大差はないか。どっちでもいいや
        ///    extendedBitmap.Bitmap.AddDirtyRect( new Int32Rect( 0, 0, extendedBitmap.Bitmap.PixelWidth, extendedBitmap.Bitmap.PixelHeight ) );
        /// 
        ///    // 自分でアンロック
        ///    extendedBitmap.Bitmap.Unlock();
        /// </summary>
        unsafe public void SetPixel(int x, int y, System.Windows.Media.Color color)
        {
            var pBackBuffer = (UInt32*)this.bitmap.BackBuffer;
            var backBufferStride = this.bitmap.BackBufferStride >> 2;

            // Example: opaque red (A=255, R=255, G=0, B=0) packs to 0xFFFF0000. Channels are
            // stored as given, with no premultiplication.
            var colorData = ((UInt32)color.A << 24) + ((UInt32)color.R << 16) + ((UInt32)color.G << 8) + (UInt32)color.B;

            // Out-of-range coordinates are ignored rather than throwing, so callers may pass
            // unclipped points.
            if (0 <= x && x < this.bitmap.PixelWidth && 0 <= y && y < this.bitmap.PixelHeight)
                *(pBackBuffer + backBufferStride * y + x) = colorData;
        }

        /// <summary>
        /// Fills the inclusive rectangle from (x1, y1) to (x2, y2), clamped to the bitmap. If x1
        /// &gt; x2 or y1 &gt; y2 after clamping, the loops run zero times and nothing is drawn.
        /// Example: (-5, 0, 2, 0) fills x = 0..2 on row 0. It neither locks nor marks anything
        /// dirty.
        /// </summary>
        unsafe public void FillRectangle(int x1, int y1, int x2, int y2, System.Windows.Media.Color color)
        {
            var pBackBuffer = (UInt32*)this.bitmap.BackBuffer;
            var backBufferStride = this.bitmap.BackBufferStride >> 2;

            var colorData = ((UInt32)color.A << 24) + ((UInt32)color.R << 16) + ((UInt32)color.G << 8) + (UInt32)color.B;

            x1 = Math.Max(0, x1);
            y1 = Math.Max(0, y1);
            x2 = Math.Min(this.bitmap.PixelWidth - 1, x2);
            y2 = Math.Min(this.bitmap.PixelHeight - 1, y2);

            for (int y = y1; y <= y2; ++y)
            {
                uint* pBackBufferStart = pBackBuffer + backBufferStride * y;

                for (int x = x1; x <= x2; ++x)
                {
                    pBackBufferStart[x] = colorData;
                }
            }
        }
        /// <summary>
        /// Draws both endpoints inclusive with an integer error-term stepper in the Bresenham
        /// style, clipping per pixel so endpoints may lie outside the image. dx and dy count the
        /// pixels spanned on each axis (|difference| + 1), or 0 when the coordinates are equal; if
        /// both are 0, nothing is drawn, not even one point.
        /// </summary>
        unsafe public void DrawLine(int x1, int y1, int x2, int y2, System.Windows.Media.Color color)
        {
            var pBackBuffer = (UInt32*)this.bitmap.BackBuffer;
            var backBufferStride = this.bitmap.BackBufferStride >> 2;

            var colorData = ((UInt32)color.A << 24) + ((UInt32)color.R << 16) + ((UInt32)color.G << 8) + (UInt32)color.B;

            var width = this.bitmap.PixelWidth;
            var height = this.bitmap.PixelHeight;

            var sx = Math.Sign(x2 - x1);
            var sy = Math.Sign(y2 - y1);
            var dx = x1 == x2 ? 0 : Math.Abs(x2 - x1) + 1;
            var dy = y1 == y2 ? 0 : Math.Abs(y2 - y1) + 1;

            if (dx == 0 && dy == 0)
                return;

            if (dx > dy)
            {
                int xS, yS, xE;

                // Endpoints are swapped so x always increases, and negating both signs keeps sy
                // pointing from the new start toward the new end.
                if (x1 < x2)
                {
                    xS = x1;
                    yS = y1;
                    xE = x2;
                }
                else
                {
                    xS = x2;
                    yS = y2;
                    xE = x1;
                    sx = -sx;
                    sy = -sy;
                }

                var x = xS;
                var y = yS;
                // m is a doubled error term. It starts at dy and grows by 2*dy per x step, and y
                // moves each time m reaches 2*dx. Example (0,0)-(4,2): dx=5, dy=3, m is 3, 9,
                // 15→5, 11→1, 7, plotting (0,0), (1,0), (2,1), (3,2), (4,2).
                var m = (long)dy;

                // Skips the hidden left columns in one jump: their error increments are added at
                // once, whole multiples of 2*dx become y steps, and the remainder is kept. Example
                // (-2,0)-(3,2): dx=6, dy=3, m = 3 + 6*2 = 15, y becomes 1, m becomes 3, the same
                // state as stepping twice. The arithmetic is 64-bit.
                if (x < 0)
                {
                    m += (dy * 2L) * (-(long)x);
                    y += (int)(sy * (m / (dx * 2)));
                    m %= (dx * 2);
                    x = 0;
                }

                while (true)
                {
                    // Stops after the end point or at the right edge; pixels outside the image's
                    // rows are skipped without ending the loop.
                    if (xE < x || width <= x)
                        break;

                    if (0 <= y && y < height)
                        *(pBackBuffer + backBufferStride * y + x) = colorData;

                    ++x;
                    m += dy * 2;
                    if (m >= dx * 2)
                    {
                        if (dx != 0)
                        {
                            m -= dx * 2;
                            y += sy;
                        }
                    }
                }
            }
            else
            {
                int xS, yS, yE;

                // Mirrors the x-major branch with the axes exchanged: y always increases, x steps
                // when m reaches 2*dy, and rows above the image are skipped in one jump.
                if (y1 < y2)
                {
                    xS = x1;
                    yS = y1;
                    yE = y2;
                }
                else
                {
                    xS = x2;
                    yS = y2;
                    yE = y1;
                    sx = -sx;
                    sy = -sy;
                }

                var x = xS;
                var y = yS;
                var m = (long)dx;

                if (y < 0)
                {
                    m += (dx * 2L) * (-(long)y);
                    x += (int)(sx * (m / (dy * 2)));
                    m %= (dy * 2);
                    y = 0;
                }

                while (true)
                {
                    if (yE < y || height <= y)
                        break;

                    if (0 <= x && x < width)
                        *(pBackBuffer + backBufferStride * y + x) = colorData;


                    ++y;
                    m += dx * 2;
                    if (m >= dy * 2)
                    {
                        if (dy != 0)
                        {
                            m -= dy * 2;
                            x += sx;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same line algorithm as DrawLine, but static and writing to a caller-supplied buffer.
        /// stride must be given in 32-bit pixels, not bytes (BackBufferStride &gt;&gt; 2 for
        /// Bgra32), and width and height bound the clipping; locking and dirty marking are left to
        /// the caller.
        /// </summary>
        unsafe public static void DrawLineFast(int x1, int y1, int x2, int y2, System.Windows.Media.Color color,
                                               UInt32* pBackBuffer, int stride, int width, int height)
        {
            var colorData = ((UInt32)color.A << 24) + ((UInt32)color.R << 16) + ((UInt32)color.G << 8) + (UInt32)color.B;

            var sx = Math.Sign(x2 - x1);
            var sy = Math.Sign(y2 - y1);
            var dx = x1 == x2 ? 0 : Math.Abs(x2 - x1) + 1;
            var dy = y1 == y2 ? 0 : Math.Abs(y2 - y1) + 1;

            if (dx == 0 && dy == 0)
                return;

            if (dx > dy)
            {
                int xS, yS, xE;

                if (x1 < x2)
                {
                    xS = x1;
                    yS = y1;
                    xE = x2;
                }
                else
                {
                    xS = x2;
                    yS = y2;
                    xE = x1;
                    sx = -sx;
                    sy = -sy;
                }

                var x = xS;
                var y = yS;
                var m = dy;

                if (x < 0)
                {
                    m += (dy * 2) * (-x);
                    y += sy * (m / (dx * 2));
                    m %= (dx * 2);
                    x = 0;
                }

                while (true)
                {
                    if (xE < x || width <= x)
                        break;

                    if (0 <= y && y < height)
                        *(pBackBuffer + stride * y + x) = colorData;

                    ++x;
                    m += dy * 2;
                    if (m >= dx * 2)
                    {
                        if (dx != 0)
                        {
                            m -= dx * 2;
                            y += sy;
                        }
                    }
                }
            }
            else
            {
                int xS, yS, yE;

                if (y1 < y2)
                {
                    xS = x1;
                    yS = y1;
                    yE = y2;
                }
                else
                {
                    xS = x2;
                    yS = y2;
                    yE = y1;
                    sx = -sx;
                    sy = -sy;
                }

                var x = xS;
                var y = yS;
                var m = dx;

                if (y < 0)
                {
                    m += (dx * 2) * (-y);
                    x += sx * (m / (dy * 2));
                    m %= (dy * 2);
                    y = 0;
                }

                while (true)
                {
                    if (yE < y || height <= y)
                        break;

                    if (0 <= x && x < width)
                        *(pBackBuffer + stride * y + x) = colorData;


                    ++y;
                    m += dx * 2;
                    if (m >= dy * 2)
                    {
                        if (dy != 0)
                        {
                            m -= dy * 2;
                            x += sx;
                        }
                    }
                }
            }
        }
    }
}
