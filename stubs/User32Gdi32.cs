// Stand-in for user32 and gdi32, which Linux lacks: a bitmap handle is a GDI+ bitmap, and a DC
// holds the graphics of the bitmap selected into it.
using System;
using System.Runtime.InteropServices;

internal struct HWND__ {
}

internal struct HBITMAP__ {
}

internal struct HDC__ {
    public IntPtr graphics;
}

internal static unsafe partial class Module1 {
    [DllImport("gdiplus")]
    private static extern Int32 GdipCreateBitmapFromScan0(Int32 width, Int32 height, Int32 stride, Int32 format, IntPtr scan0, out IntPtr bitmap);

    [DllImport("gdiplus")]
    private static extern Int32 GdipGetImageGraphicsContext(IntPtr image, out IntPtr graphics);

    [DllImport("gdiplus")]
    private static extern Int32 GdipDeleteGraphics(IntPtr graphics);

    [DllImport("gdiplus")]
    private static extern Int32 GdipDisposeImage(IntPtr image);

    // There is no desktop window: the screen is the null window.
    public static HWND__* GetDesktopWindow() {
        return null;
    }

    public static HDC__* GetWindowDC(HWND__* window) {
        return CreateCompatibleDC(null);
    }

    public static HDC__* CreateCompatibleDC(HDC__* dc) {
        HDC__* memoryDC = (HDC__*)Marshal.AllocHGlobal(sizeof(HDC__));
        memoryDC->graphics = IntPtr.Zero;
        return memoryDC;
    }

    public static HBITMAP__* CreateCompatibleBitmap(HDC__* dc, Int32 width, Int32 height) {
        IntPtr bitmap;
        // The dc argument is ignored and every bitmap is 32-bit RGB, unlike gdi32, which matches
        // the format of the device the DC belongs to.
        GdipCreateBitmapFromScan0(width, height, 0, (Int32)System.Drawing.Imaging.PixelFormat.Format32bppRgb, IntPtr.Zero, out bitmap);
        return (HBITMAP__*)bitmap.ToPointer();
    }

    /// <summary>
    /// Returns nothing, unlike gdi32, which returns the object that was selected before.
    /// </summary>
    public static void SelectObject(HDC__* dc, void* bitmap) {
        if (dc->graphics != IntPtr.Zero)
            GdipDeleteGraphics(dc->graphics);
        GdipGetImageGraphicsContext(new IntPtr(bitmap), out dc->graphics);
    }

    public static void DeleteDC(HDC__* dc) {
        if (dc->graphics != IntPtr.Zero)
            GdipDeleteGraphics(dc->graphics);
        Marshal.FreeHGlobal(new IntPtr(dc));
    }

    public static void DeleteObject(void* bitmap) {
        GdipDisposeImage(new IntPtr(bitmap));
    }

    public static void ReleaseDC(HWND__* window, HDC__* dc) {
        DeleteDC(dc);
    }
}
