using System;
using TiffViewer;
using Xunit;

public class TiffImageTests {
    [Fact]
    public void NothingLoadedHasNoFramesAndNoImage() {
        using (TiffImage tiff = new TiffImage()) {
            Assert.Equal(0, tiff.Frames);
            Assert.Null(tiff.PrepareImage(0, 0));
        }
    }
}
