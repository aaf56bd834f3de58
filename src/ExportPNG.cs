/*
 * Converts a float RGBA render buffer, split into vertical page strips, into a 24-bit bitmap and
 * saves it to a stream in a format chosen by file extension. writeImage locks the bitmap and fills
 * a managed byte array through WriteClampedPixel. It then copies that array into the locked bits,
 * unlocks, and saves. WriteClampedPixel clamps each channel to 0..1 and scales it to 0..255.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

[CompilationMapping(SourceConstructFlags.Module)]
public static class ExportPNG
{
  // Static methods
  internal static void WriteClampedPixel(float[][] buffer, long ydim, int pitch, byte[] pixels, int page, int index, int yCoord, int xCoord, Unit unitVar0) {
    float a;
    // Rows are written bottom-up, so y 0 lands in the last bitmap row. Channels are reversed
    // because 24bpp rows store blue, green, red, which puts float channel 0 at byte offset 2.
    // Channel 3 is never read. Example: 1.7 clamps to 1 and gives 255, while -0.2 gives 0.
    pixels[((int)ydim - yCoord - 1) * pitch + xCoord * 3 + 2] = (byte)(255 * ((a = Math.Max(buffer[page][index * 4 + 0], 0F)) < 1 ? a : 1));
    pixels[((int)ydim - yCoord - 1) * pitch + xCoord * 3 + 1] = (byte)(255 * ((a = Math.Max(buffer[page][index * 4 + 1], 0F)) < 1 ? a : 1));
    pixels[((int)ydim - yCoord - 1) * pitch + xCoord * 3 + 0] = (byte)(255 * ((a = Math.Max(buffer[page][index * 4 + 2], 0F)) < 1 ? a : 1));
  }
  [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, })]
  public static void writeImage(float[][] buffer, long xdim, long ydim, Stream output, string format) {
    using (Bitmap bmp = new Bitmap((int)xdim, (int)ydim, PixelFormat.Format24bppRgb)) {
      Rectangle rect = new Rectangle(0, 0, (int)xdim, (int)ydim);
      BitmapData bmd = bmp.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
      int pitch = bmd.Stride;
      // The array spans the full stride per row, so any row padding beyond xdim * 3 bytes stays
      // zero.
      byte[] pixels = ArrayModule.Create<byte>(pitch * (int)ydim, (byte)(0));
      for (int p = 0; p < buffer.Length; ++p) {
        for (int i = 0; i <= buffer[p].Length/4 - 1; ++i) {
          // Each page covers a strip pageWidth columns wide, and (p - y) * pageWidth + i equals p
          // * pageWidth + i % pageWidth. Example: xdim 8 over two pages gives width 4; page 1,
          // index 5 maps to y 1, x 5.
          int pageWidth = (int)Math.Ceiling((double)xdim / buffer.Length);
          int y = i / pageWidth;
          int x = ((p - y) * pageWidth + i);
          // Skips entries that fall past the image edge, such as padding in the last strip when
          // xdim is not a multiple of the page count.
          if (x < (int)xdim && y < (int)ydim) {
            WriteClampedPixel(buffer, ydim, pitch, pixels, p, i, y, x, null);
          }
        }
      }
      Marshal.Copy(pixels, 0, bmd.Scan0, pixels.Length);
      bmp.UnlockBits(bmd);
      var f = format.ToLower();
      // Matching ignores case but needs the leading dot, so ".PNG" works. Inputs like "png" or
      // ".jpg" reach FormatFailure, which throws Exception with "Bad image format: " followed by
      // the original text.
      bmp.Save(output, (string.Equals(f, ".bmp") ? ImageFormat.Bmp :
                        string.Equals(f, ".emf") ? ImageFormat.Emf :
                        string.Equals(f, ".exif") ? ImageFormat.Exif :
                        string.Equals(f, ".gif") ? ImageFormat.Gif :
                        string.Equals(f, ".icon") ? ImageFormat.Icon :
                        string.Equals(f, ".jpeg") ? ImageFormat.Jpeg :
                        string.Equals(f, ".png") ? ImageFormat.Png :
                        string.Equals(f, ".tiff") ? ImageFormat.Tiff :
                        string.Equals(f, ".wmf") ? ImageFormat.Wmf :
                        PrintfModule.PrintFormatToStringThen<ImageFormat, FSharpFunc<string, ImageFormat>>(new FormatFailure(), new PrintfFormat<FSharpFunc<string, ImageFormat>, Unit, string, ImageFormat, string>("Bad image format: %s")).Invoke(format)));
    }
  }

  // Closures
  [Serializable]
  internal class FormatFailure : FSharpFunc<string, ImageFormat> {
      internal FormatFailure() {
      }
      public override ImageFormat Invoke(string message) {
          throw new Exception(message);
      }
  }
}
