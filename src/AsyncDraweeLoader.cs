/*
 * Loads a set of files into drawees on a worker thread and hands them to the drawing code by file
 * name. Start retires any earlier worker and its drawees, seeds a fresh map with a null entry per
 * file, and runs Parameters.Run, which tries GDI+, then the WebP plugin, then the WIC plugin, and
 * can render the file as text instead. A finished drawee replaces its null under the map's lock
 * and is announced through the update callback; a file that yields nothing is removed. Get turns
 * missing or loading entries into shared placeholder drawees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace WhatWatchersWant
{
  class AsyncDraweeLoader : IDisposable
  {
    // スレッド
    private Thread LoadThread;
    private Parameters ThreadParameters = new Parameters();

    // プラグインを参照するのに使う
    internal static WhatWatchersWant.DynamicCall.DotNet.DynamicCaller DynamicCaller = new DynamicCall.DotNet.DynamicCaller();

    // 空の IAsyncDrawee
    private static IAsyncDrawee EmptyDrawee = new AsyncDraweeEmpty();

    // エラー用の IAsyncDrawee
    private static IAsyncDrawee ErrorDrawee = new AsyncDraweeCursor(Cursors.No);

    // ローディング用の IAsyncDrawee
    private static IAsyncDrawee LoadingDrawee = new AsyncDraweeCursor(Cursors.WaitCursor);

    // 拡張子一覧
    internal static readonly List<string> ReadableImageExtList = new List<string>();

    // パフォーマンス改善用縮小画像を作る對象になる拡張子一覧
    internal static readonly List<string> NeedThumbnailExtList = new List<string>();

    // 読取対象に成るテキストファイルの拡張子
    internal static readonly List<string> ReadableTextExtList = new List<string>();

    // 全拡張子一覧
    internal static readonly List<string> ReadableExtList = new List<string>();

    // _/固定表示の ON/OFF
    internal static bool ShowingFixedDrawee = false;

    // _/強制読込の ON/OFF
    internal static bool ReadingForcedly = false;

    // ファイルを文字列配列に読み込む
    private static string GetPlaneTextFromFile(string path)
    {
      // Opened here, so a missing file throws FileNotFoundException itself on every platform.
      using (var rtb = new RichTextBox())
      using (var stream = File.OpenRead(path))
      {
        rtb.LoadFile(stream, RichTextBoxStreamType.PlainText);
        return rtb.Text;
      }
    }

    public Dictionary<string, IAsyncDrawee> Drawees
    {
      get
      {
        return ThreadParameters.Drawees;
      }
    }

    /// <summary>
    /// Order matters: the abort flag stops the old loop at its next file, Interrupt breaks any
    /// wait, and Join makes sure the old thread has finished before its drawees are disposed. The
    /// font and brush are cloned because the worker disposes its copies when done, leaving the
    /// caller's own intact. Arguments travel as one object array, the single parameter a thread
    /// start accepts.
    /// </summary>
    public void Start(Action<IAsyncDrawee> updated, IntPtr hwnd, SD::Color background, SD::Font font, SD::Brush foreground, params string[] filenames)
    {
      lock (this)
      {
        ThreadParameters?.Abort();
        LoadThread?.Interrupt();
        LoadThread?.Join();
        ThreadParameters?.Dispose();
        ThreadParameters = new Parameters();
        foreach (var i in filenames)
        {
          Drawees[i] = null;
        }
        (LoadThread = new Thread(ThreadParameters.Run)).Start(new object[] { updated, hwnd, background, font.Clone(), foreground.Clone() });
      }
    }

    /// <summary>
    /// The worker is aborted and then waited for, so its drawees are disposed only once nothing is
    /// still writing them.
    /// </summary>
    public void Dispose()
    {
      lock (this)
      {
        LoadThread?.Abort();
        LoadThread?.Join();
        ThreadParameters?.Dispose();
      }
    }

    // The worker thread replaces and removes entries, so each reader holds the map's lock.
    public bool IsExist(string filename)
    {
      lock (Drawees)
      {
        // Null is checked first because Dictionary.ContainsKey throws for a null key; a null name
        // reads as absent.
        return filename != null && Drawees.ContainsKey(filename);
      }
    }

    /// <summary>
    /// The nested lock in IsExist re-enters the same monitor on this thread. A present key with a
    /// null value means the file is still loading.
    /// </summary>
    public bool IsLoaded(string filename)
    {
      lock (Drawees)
      {
        return IsExist(filename) && Drawees[filename] != null;
      }
    }

    /// <summary>
    /// With fixed display on, unknown names get the error cursor and loading ones the wait cursor;
    /// otherwise both get the empty drawee. These placeholders are shared statics, so a caller must
    /// not dispose them.
    /// </summary>
    public IAsyncDrawee Get(string filename)
    {
      lock (Drawees)
      {
        if (ShowingFixedDrawee)
        {
          if (!IsExist(filename))
          {
            return ErrorDrawee;
          }
          else
          {
            return Drawees[filename] ?? LoadingDrawee;
          }
        }
        else
        {
          if (!IsExist(filename))
          {
            return EmptyDrawee;
          }
          else
          {
            return Drawees[filename] ?? EmptyDrawee;
          }
        }
      }
    }

    // _/内部クラスのよーな物
    // _/Thread で使用する物
    private class Parameters
    {
      internal Dictionary<string, IAsyncDrawee> Drawees = new Dictionary<string, IAsyncDrawee>();
      private bool IsAborted;

      /// <summary>
      /// The names are copied first because the loop later replaces and removes map entries, which
      /// would break an enumeration over the live keys.
      /// </summary>
      internal void Run(object _args)
      {
        var args = (object[])_args;
        var updated = (Action<IAsyncDrawee>)args[0];
        var hwnd = (IntPtr)args[1];
        var background = (SD::Color)args[2];
        var font = (SD::Font)args[3];
        var foreground = (SD::Brush)args[4];
        var filenames = new List<string>();
        foreach (var i in Drawees.Keys)
        {
          filenames.Add(i);
        }
        foreach (var filename in filenames)
        {
          if (IsAborted)
          {
            break;
          }

          // Extensions are lowercased before matching, so only lowercase entries in the extension
          // lists can match.
          var ext = Path.GetExtension(filename).ToLower();

          var forceToReadAsText = false;
          SD::Image image = null;
          object wicDecoder = null;
          try
          {
            if (ReadableTextExtList.Contains(ext))
            {
              forceToReadAsText = true;
            }

            // システムを使用して標準読込を試みる
            try
            {
              image = Image.FromFile(Util.ToNTFSPath(filename));
            }
            catch (Exception e) when (e is OutOfMemoryException || e is NotSupportedException)
            {
              // Only GDI+'s unsupported-format errors reach the plugins; an I/O or access failure
              // on the first attempt goes straight to the outer handler.
              try
              {
                image = DynamicCaller.Call(
                  "3-Ws_webp.dll",
                  "WhatWatchersWant.WebP.WebPUtil",
                  "Load",
                  new string[] { filename }
                ) as SD::Image;
              }
              catch (System.Reflection.TargetInvocationException e1) when (e1.InnerException is IOException || e1.InnerException is UnauthorizedAccessException)
              {
                image = null;
              }
              // Reached when the WebP plugin threw an I/O or access error or returned something
              // that is not an Image, since the as cast then yields null.
              if (image == null)
              {
                try
                {
                  wicDecoder = DynamicCaller.Call(
                    "3-Ws_wic.dll",
                    "WhatWatchersWant.WIC.WICDecoder",
                    "Create",
                    new string[] { filename }
                  );
                  // Frame 0 is selected before CreateBitmap, so the first bitmap holds the first
                  // frame.
                  DynamicCaller.Call(
                    "3-Ws_wic.dll",
                    "WhatWatchersWant.WIC.WICDecoder",
                    wicDecoder,
                    "GetFrame",
                    0
                  );
                  image = DynamicCaller.Call(
                    "3-Ws_wic.dll",
                    "WhatWatchersWant.WIC.WICDecoder",
                    wicDecoder,
                    "CreateBitmap"
                  ) as Bitmap;
                }
                catch (Exception e2)
                {
                  // A decoder made before the failure is released, and no drawee gets it.
                  if (wicDecoder != null)
                  {
                    DynamicCaller.Call(
                      "3-Ws_wic.dll",
                      "WhatWatchersWant.WIC.WICDecoder",
                      wicDecoder,
                      "Dispose"
                    );
                    wicDecoder = null;
                  }
                  // Wrapping as NotSupportedException lets the outer handler treat every WIC
                  // failure like an unreadable format.
                  throw new NotSupportedException("", e2);
                }
              }
            }
          }
          catch (Exception e) when (e is OutOfMemoryException || e is NotSupportedException || e is IOException || e is UnauthorizedAccessException)
          {
            // With forced reading on, a file that failed as an image is retried as text.
            if (ReadingForcedly)
            {
              forceToReadAsText = true;
            }
            image = null;
          }

          // テキストファイル強制読込なら、画像に描く
          if (forceToReadAsText)
          {
            string planeText;
            using (var tmpg = Graphics.FromHwnd(hwnd))
            {
              SizeF size;
              try
              {
                planeText = GetPlaneTextFromFile(filename);
                size = tmpg.MeasureString(planeText, font);
                // A zero size, as empty text can measure, would make the Bitmap constructor throw,
                // so each side is raised to one pixel.
                if (size.Width == 0)
                {
                  size.Width = 1;
                }
                if (size.Height == 0)
                {
                  size.Height = 1;
                }
                image = new Bitmap((int)size.Width, (int)size.Height);
              }

              // ファイルが見つからないか開けない場合メッセージつきで表示する
              catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
              {
                planeText = "ファイルが見つかりませんでした。";
                size = tmpg.MeasureString(planeText, font);
                image = new Bitmap((int)size.Width, (int)size.Height);
              }

              // 文字列を画像にする時に大きすぎてエラーになる場合メッセージつきで表示する
              catch (ArgumentException)
              {
                // The ArgumentException comes from steps such as the Bitmap constructor rejecting
                // a measured size too large; a notice is drawn in place of the text.
                planeText = "テキストを画像として表示するには大きすぎます。";
                size = tmpg.MeasureString(planeText, font);
                image = new Bitmap((int)size.Width, (int)size.Height);
              }
            }
            using (var g = Graphics.FromImage(image))
            {
              g.Clear(background);
              g.DrawString(planeText, font, foreground, 0, 0);
            }
          }

          // 画像が無ければ終了
          if (image == null)
          {
            // The callback receives the map's current value, still the null set by Start, before
            // the entry is removed.
            updated(Drawees[filename]);
            lock (Drawees)
            {
              Drawees.Remove(filename);
            }
            continue;
          }

          // パフォーマンス改善
          if (NeedThumbnailExtList.Contains(ext))
          {
            // Redraws the image into a new one of the same size and disposes the original; the
            // lambda returning false is the abort callback GetThumbnailImage requires.
            var tmp = image.GetThumbnailImage(image.Width, image.Height, () => false, IntPtr.Zero);
            image.Dispose();
            image = tmp;
          }

          lock (Drawees)
          {
            // The new drawee takes over the image and any decoder, disposing both in its own
            // Dispose.
            Drawees[filename] = new AsyncDraweeImage(image, wicDecoder, updated);
          }
          // After an abort the drawee is still stored, so Dispose releases it, but no update is
          // sent.
          if (!IsAborted)
          {
            updated(Drawees[filename]);
          }
        }
        // The clones that Start handed over are this run's own.
        font.Dispose();
        foreground.Dispose();
      }

      internal void Abort()
      {
        IsAborted = true;
      }

      /// <summary>
      /// Entries still null are files that never finished loading, hence the null-conditional call.
      /// </summary>
      public void Dispose()
      {
        foreach (var i in Drawees.Values)
        {
          i?.Dispose();
        }
        Drawees.Clear();
      }
    }
  }
}
