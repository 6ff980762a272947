/*
 * Shows one file at a time out of a list, drawn by an AsyncDraweeLoader that is handed the whole
 * list and reports back from its own thread. The constructor runs Open, which builds Files,
 * restarts the loader and picks the shown index through ShowFile. Paint and KeyDown both fetch the
 * current file's drawee from the loader each time rather than keeping it. KeyDown turns keys into
 * animation, rotation, paging, open and save actions, then repaints. Closing the form disposes the
 * loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using SD = System.Drawing;

namespace WhatWatchersWant
{
  public partial class MainForm : Form
  {
    internal AsyncDraweeLoader Loader = new AsyncDraweeLoader();

    // 表示中のファイル一覧と番号
    internal List<string> Files = new List<string>();
    internal int Current;

    internal Help Help;

    // 保存形式（SaveFileDialog の Filter と同じ順）
    private static readonly SD::Imaging.ImageFormat[] SaveFormats = { SD::Imaging.ImageFormat.Png, SD::Imaging.ImageFormat.Jpeg, SD::Imaging.ImageFormat.Bmp, SD::Imaging.ImageFormat.Gif, SD::Imaging.ImageFormat.Tiff };

    /// <summary>
    /// The extension lists are static and shared, and this runs once per process, so entries are
    /// not added twice; ReadableExtList is filled last because it copies the two lists above.
    /// </summary>
    static MainForm()
    {
      // The loader compares lower-case extensions with the dot.
      AsyncDraweeLoader.ReadableImageExtList.AddRange(new[] { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff", ".ico", ".webp" });
      AsyncDraweeLoader.ReadableTextExtList.Add(".txt");
      AsyncDraweeLoader.NeedThumbnailExtList.AddRange(new[] { ".jpg", ".jpeg", ".png", ".bmp" });
      AsyncDraweeLoader.ReadableExtList.AddRange(AsyncDraweeLoader.ReadableImageExtList.Concat(AsyncDraweeLoader.ReadableTextExtList));
    }

    public MainForm(string[] paths)
    {
      InitializeComponent();
      Open(paths);
    }

    /// <summary>
    /// ElementAtOrDefault gives null instead of throwing when Files is empty or Current is out of
    /// range.
    /// </summary>
    private string CurrentFile
    {
      get
      {
        return Files.ElementAtOrDefault(Current);
      }
    }

    /// <summary>
    /// One file opens the readable files of its folder, by name; several files open just those.
    /// </summary>
    internal void Open(string[] paths)
    {
      // Full paths let Union match the given file against the entries from Directory.GetFiles, so
      // it is not listed twice; several files keep their given order and start at index 0.
      var files = paths.Select(Path.GetFullPath).ToList();
      var current = 0;
      if (files.Count == 1)
      {
        var file = files[0];
        // The given file is kept even when its extension is not readable. Example: opening b.png
        // in a folder holding b.png, a.png and skip.doc gives [a.png, b.png] with current 1;
        // ordinal order puts "B.png" before "a.png".
        files = Directory.GetFiles(Path.GetDirectoryName(file))
          .Where(i => AsyncDraweeLoader.ReadableExtList.Contains(Path.GetExtension(i).ToLower()))
          .Union(files)
          .OrderBy(i => i, StringComparer.Ordinal)
          .ToList();
        current = files.IndexOf(file);
      }
      Files = files;
      using (var foreground = new SD::SolidBrush(ForeColor))
      {
        // The loader's thread and animation frames call back, with a drawee or null.
        Loader.Start(drawee => BeginInvoke(new MethodInvoker(Invalidate)), Handle, BackColor, Font, foreground, files.ToArray());
      }
      ShowFile(current);
    }

    // 前後の端で回り込む
    private void ShowFile(int index)
    {
      // Only one step past either end wraps, as callers pass Current plus or minus one: from 0,
      // PageUp gives Count - 1. With no files, Current becomes -1 or 0 and CurrentFile is null.
      Current = index < 0 ? Files.Count - 1 : index >= Files.Count ? 0 : index;
      // With no file the name is null and the title stays as it was.
      Text = Path.GetFileName(CurrentFile) ?? Text;
      Invalidate();
    }

    internal void Save(string filename, SD::Imaging.ImageFormat format)
    {
      Loader.Get(CurrentFile).Save(filename, format);
    }

    private void MainForm_Paint(object sender, PaintEventArgs e)
    {
      var drawee = Loader.Get(CurrentFile);
      drawee.Calc();
      // Centred, and shrunk to fit with its proportions when larger than the window.
      var size = drawee.Rectangle.Size;
      // Example: a 1280×960 picture in a 640×480 window gives scale 0.5 and fills it from (0,0); a
      // 100×50 picture keeps scale 1 and sits at (270,215). A zero-sized picture divides to
      // infinity, so the scale stays 1.
      var scale = Math.Min(1, Math.Min((float)ClientSize.Width / size.Width, (float)ClientSize.Height / size.Height));
      var width = (int)(size.Width * scale);
      var height = (int)(size.Height * scale);
      drawee.Draw(e.Graphics, new SD::Rectangle((ClientSize.Width - width) / 2, (ClientSize.Height - height) / 2, width, height));
    }

    /// <summary>
    /// Internal so tests can call it directly; the drawee is fetched before the switch, so Ctrl+O
    /// and the toggles read the old file's drawee without using it.
    /// </summary>
    internal void MainForm_KeyDown(object sender, KeyEventArgs e)
    {
      var drawee = Loader.Get(CurrentFile);
      switch (e.KeyData)
      {
        case Keys.F1:
          (Help ?? (Help = new Help())).Show();
          break;
        // Animation is a nullable flag: true stops playing; false, and null for a drawee without
        // frames, both call Animate.
        case Keys.D1:
          if (drawee.Animation == true)
          {
            drawee.StopAnimate();
          }
          else
          {
            drawee.Animate();
          }
          break;
        // Only drawees with frames can step.
        case Keys.D2:
          if (drawee.Animation != null)
          {
            // Frame only moves by one here; the tests expect the drawee to wrap it at both ends.
            drawee.Frame -= 1;
          }
          break;
        case Keys.D3:
          if (drawee.Animation != null)
          {
            drawee.Frame += 1;
          }
          break;
        // libgdiplus loses a plain flip of a picture already drawn; a transpose (Rotate90FlipX)
        // and a turn make the same flip.
        case Keys.H:
          drawee.RotateFlip(SD::RotateFlipType.Rotate90FlipX);
          drawee.RotateFlip(SD::RotateFlipType.Rotate90FlipNone);
          break;
        case Keys.V:
          // The same transpose followed by a left turn gives a vertical flip.
          drawee.RotateFlip(SD::RotateFlipType.Rotate90FlipX);
          drawee.RotateFlip(SD::RotateFlipType.Rotate270FlipNone);
          break;
        case Keys.R:
          // A quarter turn swaps the size: an 8×6 picture becomes 6×8 and its top-left corner
          // moves to the top right.
          drawee.RotateFlip(SD::RotateFlipType.Rotate90FlipNone);
          break;
        case Keys.L:
          drawee.RotateFlip(SD::RotateFlipType.Rotate270FlipNone);
          break;
        case Keys.PageUp:
          ShowFile(Current - 1);
          break;
        case Keys.PageDown:
          ShowFile(Current + 1);
          break;
        case Keys.Control | Keys.O:
          // The description and the pattern are the same list; with ".bmp" and ".txt" the filter
          // is "*.bmp;*.txt|*.bmp;*.txt".
          using (var dialog = new OpenFileDialog { Multiselect = true, Filter = "*" + string.Join(";*", AsyncDraweeLoader.ReadableExtList) + "|*" + string.Join(";*", AsyncDraweeLoader.ReadableExtList) })
          {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
              Open(dialog.FileNames);
            }
          }
          break;
        case Keys.Control | Keys.S:
          using (var dialog = new SaveFileDialog { Filter = "PNG|*.png|JPEG|*.jpg|BMP|*.bmp|GIF|*.gif|TIFF|*.tif" })
          {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
              // FilterIndex counts from 1, so choosing JPEG, the second entry, picks
              // SaveFormats[1]; the format comes from the chosen filter, not from the typed
              // extension.
              Save(dialog.FileName, SaveFormats[dialog.FilterIndex - 1]);
            }
          }
          break;
        case Keys.Control | Keys.F2:
          // Both flags are static, so a toggle holds for every loader until pressed again.
          AsyncDraweeLoader.ShowingFixedDrawee = !AsyncDraweeLoader.ShowingFixedDrawee;
          break;
        case Keys.Control | Keys.F3:
          AsyncDraweeLoader.ReadingForcedly = !AsyncDraweeLoader.ReadingForcedly;
          break;
      }
      // Every key, handled or not, ends in a repaint.
      Invalidate();
    }

    private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      Loader.Dispose();
    }
  }
}
