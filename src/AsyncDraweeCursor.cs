using System.Drawing;
using System.Windows.Forms;

namespace WhatWatchersWant
{
  /// <summary>
  /// Draws a system cursor in place of an image; the loader uses it as the fixed picture for
  /// "loading" and "failed".
  /// </summary>
  class AsyncDraweeCursor : AsyncDraweeEmpty
  {
    private Cursor Cursor;
    public override Rectangle Rectangle
    {
      get
      {
        return _Rectangle;
      }
    }
    private Rectangle _Rectangle;

    public AsyncDraweeCursor(Cursor cursor)
    {
      Cursor = cursor;
      // The drawee reports the cursor's own size at the origin, so zooming and layout treat it
      // like a small image. Mono reports no size for standard cursors; the system's is taken then.
      _Rectangle = new Rectangle(default(Point), Cursor.Size.IsEmpty ? SystemInformation.CursorSize : Cursor.Size);
    }

    /// <summary>
    /// Disposes the wrapped cursor, so an instance must not be disposed while the cursor is still
    /// shared elsewhere.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      Cursor.Dispose();
    }

    public override void Draw(Graphics g, Rectangle dist)
    {
      Cursor.DrawStretched(g, dist);
    }

    /// <summary>
    /// The source rectangle is ignored and the target is truncated to whole pixels, so the cursor
    /// is drawn whole at its own size at that position.
    /// </summary>
    public override void Draw(Graphics g, RectangleF dist, RectangleF src)
    {
      Cursor.Draw(g, new Rectangle((int)dist.X, (int)dist.Y, (int)dist.Width, (int)dist.Height));
    }
  }
}
