/*
 * Wraps one loaded image as a drawee, drawn either by GDI+ or with a WIC decoder held as a plain
 * object and reached by name through the loader's dynamic caller. With no decoder, ImageAnimator
 * raises frame events that call the update callback, and Calc advances frames while Animation is
 * true. With a decoder, frames change only through the Frame setter, which has the decoder select
 * a frame and copy its pixels into the same bitmap.
 */
using System;
using System.Drawing.Imaging;

using SD = System.Drawing;

namespace WhatWatchersWant
{
  class AsyncDraweeImage : IAsyncDrawee, IDisposable
  {
    private Action<IAsyncDrawee> Updated;

    // publicでも良いけど、外部例外を防ぎたいため
    private SD::Image Image;
    private SD::Imaging.FrameDimension FrameDimension;

    // WICDecoder のインスタンス
    // 動的読み込みの関係で object型
    // WICDecoder でないと変なことになる
    private object WICDecoder;

    public SD::Rectangle Rectangle
    {
      get
      {
        return _Rectangle;
      }
    }
    private SD::Rectangle _Rectangle;

    private EventHandler AnimationFrameEvent;
    public bool? Animation
    {
      get
      {
        return _Animation;
      }
    }
    private bool? _Animation;
    public int Frame
    {
      get
      {
        return _Frame;
      }
      // Out-of-range values wrap: any negative value becomes the last frame and any value at or
      // past the count becomes the first, so with 3 frames -1 gives 2 and 3 gives 0; with 0
      // frames, -1 gives -1, then 0.
      set
      {
        _Frame = value;
        if (_Frame < 0)
        {
          _Frame = NumberFrames - 1;
        }
        if (_Frame < 0)
        {
          _Frame = 0;
        }
        if (_Frame >= NumberFrames)
        {
          _Frame = 0;
        }
        if (WICDecoder == null)
        {
          Image.SelectActiveFrame(FrameDimension, _Frame);
        }
        else
        {
          AsyncDraweeLoader.DynamicCaller.Call(
            "3-Ws_wic.dll",
            "WhatWatchersWant.WIC.WICDecoder",
            WICDecoder,
            "GetFrame",
            _Frame
          );
          // The cast requires an image given with a decoder to be a Bitmap; pixels are written
          // into it in place, so the drawee keeps drawing the same object.
          AsyncDraweeLoader.DynamicCaller.Call(
            "3-Ws_wic.dll",
            "WhatWatchersWant.WIC.WICDecoder",
            WICDecoder,
            "CopyPixels",
            (SD::Bitmap)Image
          );
        }
      }
    }
    private int _Frame;
    public int NumberFrames
    {
      get
      {
        return _NumberFrames;
      }
    }
    private int _NumberFrames;

    private void FrameChanged(object sender, EventArgs e)
    {
      Updated(this);
    }

    /// <summary>
    /// Animation ends up true for an animatable GDI+ image, null for a still one, and false
    /// whenever a decoder is given, whose frame count then comes from the decoder instead of the
    /// image.
    /// </summary>
    public AsyncDraweeImage(SD::Image image, object wicDecoder, Action<IAsyncDrawee> updated)
    {
      Image = image;
      Updated = updated;
      _Rectangle = new SD::Rectangle(0, 0, Image.Width, Image.Height);
      _Frame = 0;
      FrameDimension = null;
      WICDecoder = wicDecoder;
      if (wicDecoder == null)
      {
        AnimationFrameEvent = new EventHandler(FrameChanged);
        SD::ImageAnimator.Animate(Image, AnimationFrameEvent);
        if (SD::ImageAnimator.CanAnimate(Image))
        {
          _Animation = true;
          FrameDimension = new SD::Imaging.FrameDimension(Image.FrameDimensionsList[0]);
          _NumberFrames = Image.GetFrameCount(FrameDimension);
        }
        else
        {
          _Animation = null;
        }
      }
      else
      {
        _Animation = false;
        _NumberFrames = (int)AsyncDraweeLoader.DynamicCaller.Call(
          "3-Ws_wic.dll",
          "WhatWatchersWant.WIC.WICDecoder",
          wicDecoder,
          "GetFrameCount"
        );
      }
    }

    public void Dispose()
    {
      SD::ImageAnimator.StopAnimate(Image, new EventHandler(FrameChanged));
      Image.Dispose();
      if (WICDecoder != null)
      {
        AsyncDraweeLoader.DynamicCaller.Call(
          "3-Ws_wic.dll",
          "WhatWatchersWant.WIC.WICDecoder",
          WICDecoder,
          "Dispose"
        );
        WICDecoder = null;
      }
    }

    public void Calc()
    {
      if (WICDecoder == null)
      {
        if (Animation == true)
        {
          SD::ImageAnimator.UpdateFrames(Image);
        }
      }
    }

    public void Draw(SD::Graphics g, SD::Rectangle dist)
    {
      g.DrawImage(Image, dist, 0, 0, Rectangle.Width, Rectangle.Height, SD::GraphicsUnit.Pixel);
    }

    public void Draw(SD::Graphics g, SD::RectangleF dist, SD::RectangleF src)
    {
      g.DrawImage(Image, dist, src, SD::GraphicsUnit.Pixel);
    }

    public void RotateFlip(SD::RotateFlipType type)
    {
      Image.RotateFlip(type);
      // A 90 or 270 degree turn swaps width and height, so the rectangle is rebuilt from the
      // image.
      _Rectangle = new SD::Rectangle(0, 0, Image.Width, Image.Height);
    }

    public void Save(string filename, ImageFormat format)
    {
      Image.Save(filename, format);
    }

    /// <summary>
    /// Animate and StopAnimate act only on GDI+ images that can animate, so a still image keeps
    /// null while an animated one toggles between true and false.
    /// </summary>
    public void Animate()
    {
      if (WICDecoder == null)
      {
        if (_Animation != null)
        {
          SD::ImageAnimator.Animate(Image, AnimationFrameEvent);
          _Animation = true;
        }
      }
    }

    public void StopAnimate()
    {
      if (WICDecoder == null)
      {
        if (_Animation != null)
        {
          SD::ImageAnimator.StopAnimate(Image, AnimationFrameEvent);
          _Animation = false;
        }
      }
    }
  }
}
