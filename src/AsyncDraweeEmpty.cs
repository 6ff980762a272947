/*
 * Supplies a drawee that draws nothing: a zero rectangle, no animation state, no frames, and
 * members that do nothing. The loader returns it where there is nothing to show, and subclasses
 * such as the cursor drawee override only the members they support.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using SD = System.Drawing;

namespace WhatWatchersWant
{
  class AsyncDraweeEmpty : IAsyncDrawee, IDisposable
  {
    public virtual SD::Rectangle Rectangle
    {
      get
      {
        return default(SD::Rectangle);
      }
    }

    /// <summary>
    /// Null here matches the image drawee's value for content that cannot animate.
    /// </summary>
    public virtual bool? Animation
    {
      get
      {
        return default(bool?);
      }
    }

    public virtual int Frame
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }

    public virtual int NumberFrames
    {
      get
      {
        return 0;
      }
    }

    public virtual void Dispose()
    {
    }

    public virtual void Calc()
    {
    }

    public virtual void Draw(Graphics g, Rectangle dist)
    {
    }

    public virtual void Draw(Graphics g, RectangleF dist, RectangleF src)
    {
    }

    public virtual void RotateFlip(RotateFlipType type)
    {
    }

    public virtual void Save(string filename, ImageFormat format)
    {
    }

    public virtual void Animate()
    {
    }

    public virtual void StopAnimate()
    {
    }
  }
}
