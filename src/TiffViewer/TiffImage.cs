/*
 * Wraps a natively allocated image object in a managed, disposable class and turns one of its
 * frames into a System.Drawing.Image. LoadImage converts the path to a native wide string held by
 * a marshal_context. It then gets the image pointer from Module1.adi and passes both to
 * Module1.ado, and a false result tears everything down again. PrepareImage reuses the stored
 * filename pointer, so the context must live as long as the image. DestroyImage is the one
 * teardown path, shared by reloading and Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using msclr.interop;

namespace TiffViewer
{
public partial class TiffImage : IDisposable {
    /// <summary>
    /// Null whenever no image is loaded, and each member checks it before calling into Module1.
    /// </summary>
    private unsafe CxImage* m_pCxImage;
    private unsafe Char* m_filename;
    private Int32 m_iCurrentFrame;
    private marshal_context m_context;

    public unsafe TiffImage() {
        m_pCxImage = null;
        m_filename = null;
        m_iCurrentFrame = 0;
        m_context = null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe Boolean LoadImage(String filename) {
        // Frees any earlier image and filename first, so calling LoadImage twice does not leak the
        // first load.
        DestroyImage();
        m_context = new marshal_context();
        m_filename = m_context.ConvertToNative(ref filename);
        m_pCxImage = Module1.adi();
        Boolean loaded = Module1.ado(m_pCxImage, m_filename, 0);
        if (!loaded)
            DestroyImage();
        return loaded;
    }

    public unsafe Int32 Frames {
    get {
        Int32 frameCount;
        // Reports 0 before a successful load or after disposal, so callers can use it as a bounds
        // check.
        if (m_pCxImage != null)
            frameCount = Module1.adq(m_pCxImage);
        else
            frameCount = 0;
        return frameCount;
    }
    }

    public unsafe Image PrepareImage(Int32 frame, Int32 rotate) {
        HBITMAP__* bitmap;
        HDC__* memoryDC;
        Image result;
        HDC__* windowDC;
        HWND__* desktop;
        if (m_pCxImage != null) {
            // Frames are switched only when the request differs from the cached index and is below
            // the frame count; otherwise the current frame is drawn again. With 3 frames, asking
            // for frame 5 redraws whichever frame is current.
            if (frame != m_iCurrentFrame && frame < Module1.adq(m_pCxImage)) {
                Module1.ads(m_pCxImage);
                Module1.adn(m_pCxImage, frame);
                // Reloads from m_filename, which is still valid because the context that owns it
                // has not been disposed.
                Module1.ado(m_pCxImage, m_filename, 0);
                m_iCurrentFrame = frame;
            }

            desktop = Module1.GetDesktopWindow();
            windowDC = Module1.GetWindowDC(desktop);
            memoryDC = Module1.CreateCompatibleDC(null);
            // The bitmap is made compatible with the desktop DC, not the memory DC, because a
            // fresh memory DC holds only a 1x1 monochrome bitmap. Width and height come from adl
            // and adm.
            bitmap = Module1.CreateCompatibleBitmap(windowDC, (Int32)Module1.adl(m_pCxImage), (Int32)Module1.adm(m_pCxImage));
            Module1.SelectObject(memoryDC, bitmap);
            Module1.adk(m_pCxImage, memoryDC, 0, 0, (Int32)Module1.adl(m_pCxImage), (Int32)Module1.adm(m_pCxImage), 0, false);
            result = Image.FromHbitmap(new IntPtr(bitmap));
            // The GDI objects are released only after FromHbitmap, so the only thing that survives
            // the call is the managed Image.
            Module1.DeleteDC(memoryDC);
            Module1.DeleteObject(bitmap);
            Module1.ReleaseDC(desktop, windowDC);
        }
        else
            result = null;

        return result;
    }

    private unsafe void DestroyImage() {
        if (m_pCxImage != null)
            Module1.adj(m_pCxImage);
        m_pCxImage = null;
        if (m_context != null)
            m_context.Dispose();
        m_context = null;
        // The filename pointed into memory freed when the context was disposed, so it is cleared
        // along with it.
        m_filename = null;
        m_iCurrentFrame = 0;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {
        if (disposing)
            DestroyImage();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

} // namespace TiffViewer
