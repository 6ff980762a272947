using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace WhatWatchersWant.WebP
{
  /// <summary>
  /// Decodes a still WebP picture with libwebp.
  /// </summary>
  public static class WebPUtil
  {
    [DllImport("libwebp")]
    private static extern int WebPGetInfo(byte[] data, UIntPtr dataSize, out int width, out int height);

    [DllImport("libwebp")]
    private static extern IntPtr WebPDecodeBGRAInto(byte[] data, UIntPtr dataSize, IntPtr output, UIntPtr outputSize, int outputStride);

    /// <summary>
    /// Null when the data is not a still WebP picture; a missing file throws.
    /// </summary>
    public static Image Load(string filename)
    {
      var data = File.ReadAllBytes(filename);
      int width, height;
      if (WebPGetInfo(data, (UIntPtr)data.Length, out width, out height) == 0)
      {
        return null;
      }
      var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
      var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
      var decoded = WebPDecodeBGRAInto(data, (UIntPtr)data.Length, bits.Scan0, (UIntPtr)(bits.Stride * height), bits.Stride);
      bitmap.UnlockBits(bits);
      // An animation is not decoded here.
      if (decoded == IntPtr.Zero)
      {
        bitmap.Dispose();
        return null;
      }
      return bitmap;
    }
  }
}
