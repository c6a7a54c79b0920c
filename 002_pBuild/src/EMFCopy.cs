/*
 * Renders a WPF element into a 96-dpi bitmap and puts it on the clipboard, either straight as an
 * image or wrapped in an enhanced metafile. Both public methods go through render, which takes its
 * size from the element's actual size, so the element must already be laid out. The metafile path
 * encodes the bitmap as PNG, reloads it as a GDI+ bitmap, draws it into a metafile made against
 * the owner window's device context, and hands a copy of the metafile handle to the Win32
 * clipboard.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace pBuild
{
    /// <summary>
    /// Copies a part of the window to the clipboard as a picture: a bitmap, or an enhanced
    /// metafile (holding that bitmap) that office programs paste as a drawing.
    /// </summary>
    public static class EMFCopy
    {
        /// <summary>
        /// Standard clipboard format number for an enhanced metafile handle, given to
        /// SetClipboardData.
        /// </summary>
        private const uint CF_ENHMETAFILE = 14;

        [DllImport("user32.dll")]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("user32.dll")]
        private static extern bool EmptyClipboard();
        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);
        [DllImport("user32.dll")]
        private static extern bool CloseClipboard();
        [DllImport("gdi32.dll")]
        private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL);
        [DllImport("gdi32.dll")]
        private static extern bool DeleteEnhMetaFile(IntPtr hemf);

        public static void CopyUIElementToClipboard(FrameworkElement element)
        {
            Clipboard.SetImage(render(element));
        }

        /// <summary>
        /// The metafile is made against the owner window's device context and the clipboard is
        /// opened for that window.
        /// </summary>
        public static void CopyVisualToWmfClipboard(FrameworkElement element, Window owner)
        {
            MemoryStream png = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // The PNG round trip turns the WPF bitmap into a stream that System.Drawing.Bitmap can
            // read.
            encoder.Frames.Add(BitmapFrame.Create(render(element)));
            encoder.Save(png);
            IntPtr hwnd = ((System.Windows.Interop.IWin32Window)owner.AsWin32()).Handle;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(png))
            using (System.Drawing.Graphics screen = System.Drawing.Graphics.FromHwnd(hwnd))
            {
                IntPtr hdc = screen.GetHdc();
                // The device context only sets the metafile's reference resolution and is released
                // right after; drawing is recorded into an in-memory stream.
                Metafile metafile = new Metafile(new MemoryStream(), hdc, EmfType.EmfPlusDual);
                screen.ReleaseHdc(hdc);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(metafile))
                {
                    g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                }
                IntPtr hemf = metafile.GetHenhmetafile();
                if (OpenClipboard(hwnd))
                {
                    EmptyClipboard();
                    // The clipboard gets its own copy, since the system owns data once it is set;
                    // the original handle is deleted below whether or not the clipboard opened.
                    SetClipboardData(CF_ENHMETAFILE, CopyEnhMetaFile(hemf, IntPtr.Zero));
                    CloseClipboard();
                }
                DeleteEnhMetaFile(hemf);
                metafile.Dispose();
            }
        }

        private static BitmapSource render(FrameworkElement element)
        {
            // Sizes round up, so an element 200.4 units wide gives a 201-pixel bitmap; at 96 dpi
            // one pixel is one device-independent unit.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(element.ActualWidth), (int)Math.Ceiling(element.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return bitmap;
        }
    }
}
