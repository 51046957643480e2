/*
 * Xunit tests drive TiffImage through loading, page counting and page rendering against pages.tif,
 * a fixture expected beside the test assembly. The assertions tell its three pages apart by size
 * and by the colour of the bottom-right pixel. Each test makes and disposes its own TiffImage, so
 * no state passes between tests. The last test reaches marshal_context by reflection and checks
 * that a second Dispose after two conversions completes.
 */
using System;
using System.Drawing;
using TiffViewer;
using Xunit;

public class TiffImageTests {
    private static readonly String Pages = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pages.tif");

    private static void AssertPage(Image image, Int32 width, Int32 height, Color colour) {
        Assert.Equal(new Size(width, height), image.Size);
        // ToArgb compares colours by value, since Color equality also compares names, and a pixel
        // read back is never a named colour like Color.Red.
        Assert.Equal(colour.ToArgb(), ((Bitmap)image).GetPixel(width - 1, height - 1).ToArgb());
    }

    [Fact]
    public void NothingLoadedHasNoFramesAndNoImage() {
        using (TiffImage tiff = new TiffImage()) {
            Assert.Equal(0, tiff.Frames);
            // With nothing loaded, page 0 is expected to give null rather than throw.
            Assert.Null(tiff.PrepareImage(0, 0));
        }
    }

    [Fact]
    public void LoadedFileRendersEachPage() {
        using (TiffImage tiff = new TiffImage()) {
            Assert.True(tiff.LoadImage(Pages));
            Assert.Equal(3, tiff.Frames);
            AssertPage(tiff.PrepareImage(0, 0), 8, 6, Color.Red);
            AssertPage(tiff.PrepareImage(1, 0), 4, 5, Color.Blue);
            // Lime is pure green, 0,255,0, unlike Color.Green, which is 0,128,0.
            AssertPage(tiff.PrepareImage(2, 0), 3, 3, Color.Lime);
        }
    }

    [Fact]
    public void PagePastTheLastRendersTheCurrentPage() {
        using (TiffImage tiff = new TiffImage()) {
            tiff.LoadImage(Pages);
            tiff.PrepareImage(1, 0);
            // The fixture has pages 0 to 2, so page 3 is expected to give page 1 again, the last
            // one prepared.
            AssertPage(tiff.PrepareImage(3, 0), 4, 5, Color.Blue);
        }
    }

    [Fact]
    public void MissingFileLeavesNothingLoaded() {
        using (TiffImage tiff = new TiffImage()) {
            tiff.LoadImage(Pages);
            // The first load succeeds, so this checks that a failed load clears a page that was
            // already loaded.
            Assert.False(tiff.LoadImage(Pages + ".missing"));
            Assert.Equal(0, tiff.Frames);
            Assert.Null(tiff.PrepareImage(0, 0));
        }
    }

    [Fact]
    public void DisposedImageHasNoFrames() {
        TiffImage tiff = new TiffImage();
        tiff.LoadImage(Pages);
        tiff.Dispose();
        // Frames is read after Dispose, so the property must still work on a disposed object and
        // report 0.
        Assert.Equal(0, tiff.Frames);
    }

    [Fact]
    public void ContextDisposedTwiceFreesItsStringsOnce() {
        Type type = typeof(TiffImage).Assembly.GetType("msclr.interop.marshal_context");
        // Passing true lets Activator use a constructor that is not public.
        IDisposable context = (IDisposable)Activator.CreateInstance(type, true);
        for (Int32 i = 0; i < 2; i++)
            type.GetMethod("ConvertToNative").Invoke(context, new Object[] { Pages });
        context.Dispose();
        // The test passes only if this second Dispose returns without throwing.
        context.Dispose();
    }
}
