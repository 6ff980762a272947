/*
 * xUnit tests that build MainForm instances on files in fresh temp folders or in the data folder
 * beside the test assembly, wait for loading, then drive the form by calling its KeyDown handler
 * directly. Results are checked through the loader's drawees, often by drawing one into a bitmap
 * and reading pixels. Each form is recorded in Forms and closed in Dispose, which xUnit calls
 * after each test. Tests that flip the loader's static flags switch them back in finally, so later
 * tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WhatWatchersWant.Tests
{
  public class MainFormTests : IDisposable
  {
    private readonly List<MainForm> Forms = new List<MainForm>();

    // The runner starts a timer as the process ends; Mono aborts when that is the first timer and
    // its scheduler is still being set up, so one is set up here.
    static MainFormTests()
    {
      new System.Threading.Timer(_ => { }).Dispose();
    }

    // Closing is what disposes the loader and stops its animations.
    public void Dispose()
    {
      Forms.ForEach(i => i.Close());
    }

    /// <summary>
    /// Holds still.webp, two.webp and three.gif, used by the picture tests.
    /// </summary>
    private static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(MainFormTests).Assembly.Location), "data");

    private static string NewFolder()
    {
      return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    // Top-left quarter red, the rest blue.
    private static string WritePng(string folder, string name)
    {
      // The 8×6 picture puts red on pixels 0..3 across and 0..2 down, so (1,1) is red and (5,4) is
      // blue.
      var path = Path.Combine(folder, name);
      using (var bitmap = new Bitmap(8, 6))
      using (var g = Graphics.FromImage(bitmap))
      {
        g.Clear(Color.Blue);
        g.FillRectangle(Brushes.Red, 0, 0, 4, 3);
        bitmap.Save(path, ImageFormat.Png);
      }
      return path;
    }

    private MainForm Open(params string[] paths)
    {
      var form = new MainForm(paths);
      Forms.Add(form);
      // Polls every 50 ms, for up to 10 seconds, until no drawee entry is null; it returns even if
      // loading has not finished, so a slow load fails an assertion instead of hanging.
      for (var i = 0; i < 200 && form.Loader.Drawees.ContainsValue(null); i++)
      {
        Thread.Sleep(50);
      }
      return form;
    }

    private static IAsyncDrawee Shown(MainForm form)
    {
      // Indexes Files directly, so unlike the form's own lookup it throws when no file is open.
      return form.Loader.Get(form.Files[form.Current]);
    }

    private static void Press(MainForm form, Keys key)
    {
      // No window message is sent, so the handler's Invalidate only queues a paint that the test
      // never waits for.
      form.MainForm_KeyDown(form, new KeyEventArgs(key));
    }

    private static Bitmap Render(IAsyncDrawee drawee)
    {
      // The bitmap takes the drawee's own size and the drawee is drawn at its own Rectangle, so
      // with that Rectangle at the origin each bitmap pixel is a picture pixel.
      var bitmap = new Bitmap(drawee.Rectangle.Width, drawee.Rectangle.Height);
      using (var g = Graphics.FromImage(bitmap))
      {
        drawee.Draw(g, drawee.Rectangle);
      }
      return bitmap;
    }

    [Fact]
    public void StartListsTheFolderAndLoadsTheGivenPng()
    {
      var folder = NewFolder();
      var b = WritePng(folder, "b.png");
      var a = WritePng(folder, "a.png");
      File.WriteAllText(Path.Combine(folder, "skip.doc"), "x");
      var form = Open(b);
      // b.png is written first but listed second, and skip.doc is left out for its extension.
      Assert.Equal(new[] { a, b }, form.Files);
      Assert.Equal(1, form.Current);
      Assert.Equal(new Rectangle(0, 0, 8, 6), Shown(form).Rectangle);
      Assert.Equal(Color.Red.ToArgb(), Render(Shown(form)).GetPixel(1, 1).ToArgb());
    }

    [Fact]
    public void TextFileIsDrawnAsText()
    {
      var path = Path.Combine(NewFolder(), "c.txt");
      File.WriteAllText(path, "hello");
      var form = Open(path);
      using (var bitmap = Render(Shown(form)))
      {
        Assert.True(bitmap.Width > 10);
        // Scans every pixel for the form's foreground colour, the brush colour handed to the
        // loader.
        Assert.Contains(Enumerable.Range(0, bitmap.Width).SelectMany(x => Enumerable.Range(0, bitmap.Height).Select(y => bitmap.GetPixel(x, y))), c => c.ToArgb() == form.ForeColor.ToArgb());
      }
    }

    [Fact]
    public void MissingFilesEndAsUnreadableAndLoadingGoesOn()
    {
      var folder = NewFolder();
      var txt = Path.Combine(folder, "missing.txt");
      var png = Path.Combine(folder, "missing.png");
      var a = WritePng(folder, "a.png");
      // A file that another program holds open cannot be read either.
      var locked = Path.Combine(folder, "locked.txt");
      File.WriteAllText(locked, "x");
      MainForm form;
      using (File.Open(locked, FileMode.Open, FileAccess.Read, FileShare.None))
      {
        // Open waits for loading inside the using, so locked.txt stays locked while the loader
        // reads it.
        form = Open(txt, png, locked, a);
      }
      using (var g = Graphics.FromHwnd(form.Handle))
      {
        var size = g.MeasureString("ファイルが見つかりませんでした。", form.Font);
        // The missing and the locked text file both take the size of the same message measured in
        // the form's font and truncated to whole pixels.
        Assert.Equal(new Size((int)size.Width, (int)size.Height), form.Loader.Get(txt).Rectangle.Size);
        Assert.Equal(new Size((int)size.Width, (int)size.Height), form.Loader.Get(locked).Rectangle.Size);
        // The missing PNG fails differently, yet a.png after it still loads.
        Assert.False(form.Loader.IsExist(png));
        Assert.True(form.Loader.IsLoaded(a));
      }
    }

    [Fact]
    public void StillWebPIsReadByThePlugIn()
    {
      var form = Open(Path.Combine(Data, "still.webp"));
      Assert.Equal(new Rectangle(0, 0, 3, 2), Shown(form).Rectangle);
      Assert.Null(Shown(form).Animation);
    }

    [Fact]
    public void AnimatedWebPIsReadByWICAndSteppedWith3()
    {
      var form = Open(Path.Combine(Data, "two.webp"));
      var drawee = Shown(form);
      Assert.Equal(2, drawee.NumberFrames);
      Assert.Equal(Color.Red.ToArgb(), Render(drawee).GetPixel(2, 2).ToArgb());
      Press(form, Keys.D3);
      Assert.Equal(Color.Blue.ToArgb(), Render(drawee).GetPixel(2, 2).ToArgb());
    }

    [Fact]
    public void GifStopsPlaysAndStepsWrapping()
    {
      // three.gif starts playing, so the first 1 stops it.
      var form = Open(Path.Combine(Data, "three.gif"));
      var drawee = Shown(form);
      Press(form, Keys.D1);
      Assert.False(drawee.Animation);
      var colours = new[] { Color.Lime, Color.Blue, Color.Red };
      // Steps go to frames 1, 2 and then 0, so the third press wraps; a 2 from frame 0 wraps back
      // to 2.
      for (var i = 1; i <= 3; i++)
      {
        Press(form, Keys.D3);
        Assert.Equal(i % 3, drawee.Frame);
        Assert.Equal(colours[i - 1].ToArgb(), Render(drawee).GetPixel(15, 15).ToArgb());
      }
      Press(form, Keys.D2);
      Assert.Equal(2, drawee.Frame);
      Press(form, Keys.D1);
      Assert.True(drawee.Animation);
    }

    [Fact]
    public void RTurnsThePictureRightAndVHFlipIt()
    {
      var form = Open(WritePng(NewFolder(), "a.png"));
      // Each key is pressed after the picture has been drawn; the red quarter goes where it belongs.
      foreach (var step in new[] { Tuple.Create(Keys.R, 4, 1), Tuple.Create(Keys.V, 4, 6), Tuple.Create(Keys.H, 1, 6) })
      {
        Render(Shown(form)).Dispose();
        Press(form, step.Item1);
        using (var bitmap = Render(Shown(form)))
        {
          Assert.Equal(new Size(6, 8), bitmap.Size);
          Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(step.Item2, step.Item3).ToArgb());
          // The diagonally opposite pixel must still be blue, which catches a picture that was
          // left unchanged.
          Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(5 - step.Item2, 7 - step.Item3).ToArgb());
        }
      }
    }

    [Fact]
    public void CtrlF2ShowsTheNoCursorForAFailedFile()
    {
      var path = Path.Combine(NewFolder(), "bad.xyz");
      File.WriteAllText(path, "nothing");
      var form = Open(path);
      // bad.xyz is listed only because it was given directly; its drawee is empty.
      Assert.True(Shown(form).Rectangle.IsEmpty);
      Press(form, Keys.Control | Keys.F2);
      try
      {
        Assert.IsType<AsyncDraweeCursor>(Shown(form));
        Assert.False(Shown(form).Rectangle.IsEmpty);
      }
      finally
      {
        Press(form, Keys.Control | Keys.F2);
      }
    }

    [Fact]
    public void CtrlF3ReadsAnUnreadableFileAsText()
    {
      var path = Path.Combine(NewFolder(), "bad.xyz");
      File.WriteAllText(path, "nothing");
      // No paths gives an empty list; the flag is set before opening, so the loader reads the file
      // under it.
      var form = Open();
      Press(form, Keys.Control | Keys.F3);
      try
      {
        form.Open(new[] { path });
        for (var i = 0; i < 200 && !form.Loader.IsLoaded(path); i++)
        {
          Thread.Sleep(50);
        }
        Assert.IsType<AsyncDraweeImage>(Shown(form));
      }
      finally
      {
        Press(form, Keys.Control | Keys.F3);
      }
    }

    [Fact]
    public void PageDownMovesToTheNextFileAndWraps()
    {
      var folder = NewFolder();
      var a = WritePng(folder, "a.png");
      WritePng(folder, "b.png");
      var form = Open(a);
      Press(form, Keys.PageDown);
      Assert.Equal("b.png", form.Text);
      // From the last file PageDown wraps back to the first, shown in the title.
      Press(form, Keys.PageDown);
      Assert.Equal("a.png", form.Text);
    }

    [Fact]
    public void SaveWritesTheShownPicture()
    {
      var folder = NewFolder();
      var form = Open(WritePng(folder, "a.png"));
      var path = Path.Combine(folder, "saved.jpg");
      // Calls Save directly, skipping the dialog and its filter index.
      form.Save(path, ImageFormat.Jpeg);
      using (var image = Image.FromFile(path))
      {
        Assert.Equal(new Size(8, 6), image.Size);
        Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
      }
    }

    [Fact]
    public void F1ShowsHelpAndClosingOnlyHidesIt()
    {
      var form = Open();
      // Help is created on the first F1 only; since closing leaves it hidden but not disposed, the
      // second F1 shows the same instance.
      Press(form, Keys.F1);
      var help = form.Help;
      Assert.True(help.Visible);
      help.Close();
      Assert.False(help.Visible);
      Assert.False(help.IsDisposed);
      Press(form, Keys.F1);
      Assert.Same(help, form.Help);
      Assert.True(help.Visible);
    }
  }
}
