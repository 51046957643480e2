// Stand-in for the native CxImage imaging library: a CxImage holds one decoded page of a file,
// and decoding hands on to System.Drawing (libgdiplus under Mono).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

internal struct CxImage {
    public Int32 frame;
    public Int32 frames;
    public UInt32 width;
    public UInt32 height;
    public IntPtr page;
}

internal static unsafe partial class Module1 {
    public static CxImage* adi() {
        CxImage* image = (CxImage*)Marshal.AllocHGlobal(sizeof(CxImage));
        *image = new CxImage();
        return image;
    }

    public static void adj(CxImage* image) {
        ads(image);
        Marshal.FreeHGlobal(new IntPtr(image));
    }

    public static Int32 adq(CxImage* image) {
        return image->frames;
    }

    public static void adn(CxImage* image, Int32 frame) {
        image->frame = frame;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static Boolean ado(CxImage* image, Char* filename, Int32 type) {
        Image file = null;
        try {
            file = Image.FromFile(new String(filename));
            file.SelectActiveFrame(FrameDimension.Page, image->frame);
        }
        catch (Exception) {
            if (file != null)
                file.Dispose();
            return false;
        }
        image->frames = file.GetFrameCount(FrameDimension.Page);
        image->width = (UInt32)file.Width;
        image->height = (UInt32)file.Height;
        image->page = GCHandle.ToIntPtr(GCHandle.Alloc(file));
        return true;
    }

    public static void ads(CxImage* image) {
        if (image->page != IntPtr.Zero) {
            GCHandle page = GCHandle.FromIntPtr(image->page);
            ((Image)page.Target).Dispose();
            page.Free();
        }
        image->page = IntPtr.Zero;
        image->width = 0;
        image->height = 0;
    }

    public static UInt32 adl(CxImage* image) {
        return image->width;
    }

    public static UInt32 adm(CxImage* image) {
        return image->height;
    }

    public static void adk(CxImage* image, HDC__* dc, Int32 x, Int32 y, Int32 cx, Int32 cy, Int32 clip, [MarshalAs(UnmanagedType.U1)] Boolean smooth) {
        using (Graphics graphics = Graphics.FromHdc(dc->graphics))
            graphics.DrawImage((Image)GCHandle.FromIntPtr(image->page).Target, x, y, cx, cy);
    }
}
