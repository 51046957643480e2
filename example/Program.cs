/*
 * Loads the file named by the first argument, prints its page count and saves each page as a PNG
 * named page0.png, page1.png and so on, returning 1 when loading fails.
 */
using System;
using System.Drawing.Imaging;
using TiffViewer;

public static class Program {
    public static Int32 Main(String[] args) {
        using (TiffImage tiff = new TiffImage()) {
            if (!tiff.LoadImage(args[0])) {
                Console.Error.WriteLine("Cannot open " + args[0]);
                return 1;
            }
            Console.WriteLine(tiff.Frames + " pages");
            for (Int32 frame = 0; frame < tiff.Frames; frame++)
                tiff.PrepareImage(frame, 0).Save("page" + frame + ".png", ImageFormat.Png);
        }
        return 0;
    }
}
