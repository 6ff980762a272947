// Working replacement for the Windows Imaging Component plug-in, which cannot be had off Windows:
// the same members, decoding with ImageMagick's MagickWand library.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace WhatWatchersWant.WIC
{
  public class WICDecoder
  {
    private const string MagickWand = "libMagickWand-6.Q16.so.6";

    // StorageType.CharPixel
    private const int CharPixel = 1;

    [DllImport(MagickWand)]
    private static extern IntPtr NewMagickWand();

    [DllImport(MagickWand)]
    private static extern IntPtr DestroyMagickWand(IntPtr wand);

    [DllImport(MagickWand)]
    private static extern bool MagickReadImage(IntPtr wand, string filename);

    [DllImport(MagickWand)]
    private static extern IntPtr MagickCoalesceImages(IntPtr wand);

    [DllImport(MagickWand)]
    private static extern UIntPtr MagickGetNumberImages(IntPtr wand);

    [DllImport(MagickWand)]
    private static extern bool MagickSetIteratorIndex(IntPtr wand, IntPtr index);

    [DllImport(MagickWand)]
    private static extern UIntPtr MagickGetImageWidth(IntPtr wand);

    [DllImport(MagickWand)]
    private static extern UIntPtr MagickGetImageHeight(IntPtr wand);

    [DllImport(MagickWand)]
    private static extern bool MagickExportImagePixels(IntPtr wand, IntPtr x, IntPtr y, UIntPtr columns, UIntPtr rows, string map, int storage, IntPtr pixels);

    private IntPtr Wand;

    /// <summary>
    /// Throws when the file cannot be decoded.
    /// </summary>
    public static WICDecoder Create(string filename)
    {
      var wand = NewMagickWand();
      try
      {
        if (!MagickReadImage(wand, filename))
        {
          throw new NotSupportedException(filename);
        }
        // Frames are composed to full size, so each fits the bitmap made from frame 0.
        return new WICDecoder { Wand = MagickCoalesceImages(wand) };
      }
      finally
      {
        DestroyMagickWand(wand);
      }
    }

    public int GetFrameCount()
    {
      return (int)MagickGetNumberImages(Wand).ToUInt64();
    }

    public void GetFrame(int index)
    {
      MagickSetIteratorIndex(Wand, (IntPtr)index);
    }

    public Bitmap CreateBitmap()
    {
      var bitmap = new Bitmap((int)MagickGetImageWidth(Wand).ToUInt64(), (int)MagickGetImageHeight(Wand).ToUInt64(), PixelFormat.Format32bppArgb);
      CopyPixels(bitmap);
      return bitmap;
    }

    public void CopyPixels(Bitmap bitmap)
    {
      var bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
      MagickExportImagePixels(Wand, IntPtr.Zero, IntPtr.Zero, (UIntPtr)bitmap.Width, (UIntPtr)bitmap.Height, "BGRA", CharPixel, bits.Scan0);
      bitmap.UnlockBits(bits);
    }

    public void Dispose()
    {
      DestroyMagickWand(Wand);
      Wand = IntPtr.Zero;
    }
  }
}
