/*
 * Shows a read-only help window listing the viewer's mouse and key bindings. Help_Load fills the
 * text box once with that list and focuses it, and a user close or Alt+Q only hides the form so
 * the same instance can be shown again.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WhatWatchersWant
{
  public partial class Help : Form
  {
    public Help()
    {
      InitializeComponent();
    }

    private void Help_Load(object sender, EventArgs e)
    {
      // 表示文字列
      var text = new StringBuilder();
      // Only Alt+Q, caught in textBox_KeyUp, acts inside this window; the other lines just
      // describe bindings.
      text.AppendLine("※ Ctrl/Shift の組み合わせが可能な場合、変化量がそれに応じて変化");
      text.AppendLine("左クリック＋移動: ウィンドウ移動");
      text.AppendLine("右クリック＋移動: スクロール");
      text.AppendLine("左クリック＋右クリック: システム情報表示の ON/OFF");
      text.AppendLine("中クリック＋左クリック＋右クリック: プログラム終了");
      text.AppendLine("左ダブルクリック: 最大化");
      text.AppendLine("右ダブルクリック: 最小化");
      text.AppendLine("中ダブルクリック: フルスクリーン");
      text.AppendLine("ホイール: 縦スクロール");
      text.AppendLine("ホイール＋中クリック: 横スクロール");
      text.AppendLine("ホイール＋右クリック: 画像変更");
      text.AppendLine("ホイール＋左クリック: ズームイン/アウト");
      // システム
      text.AppendLine("F1: ヘルプ（これ）");
      text.AppendLine("F3 - F10: 補間レベルを指定");
      text.AppendLine("F12: 最前面表示の ON/OFF");
      text.AppendLine("Tab: システム情報表示の ON/OFF");
      text.AppendLine("Enter: フルスクリーン");
      // アニメーション
      text.AppendLine("1: (アニメ用)停止・再生");
      text.AppendLine("2: (アニメ用)前の画像");
      text.AppendLine("3: (アニメ用)次の画像");
      text.AppendLine("H: 左右反転");
      text.AppendLine("V: 上下反転");
      text.AppendLine("R: 右に回転");
      text.AppendLine("L: 左に回転");
      // カーソルキー
      text.AppendLine("←↑→↓: スクロール（Ctrl/Shift の組み合わせ可）");
      text.AppendLine("PageUp, PageDown: 同フォルダ内での画像変更（Ctrl/Shift の組み合わせ可）");
      text.AppendLine("Home: 画像番号を一番最初にする");
      text.AppendLine("End: 画像番号を一番最後にする");
      // Alt キー
      text.AppendLine("Alt + ←↑→↓: 指定方向へズーム（Ctrl/Shift の組み合わせ可）");
      text.AppendLine("Alt + PageUp, PageDown: ズームイン/アウト（Ctrl/Shift の組み合わせ可）");
      text.AppendLine("Alt + Home: 等倍");
      text.AppendLine("Alt + End: 現在の倍率を縦横掛けて平方根した物に合わせる");
      text.AppendLine("Alt + N: 最小化");
      text.AppendLine("Alt + Q: プログラム終了");
      text.AppendLine("Alt + R: 元のサイズに戻す");
      text.AppendLine("Alt + X: 最大化");
      // Ctrl キー
      text.AppendLine("Ctrl + F2: 読み込み中/失敗時の固定画像表示 ON/OFF");
      text.AppendLine("Ctrl + F3: 読み込み不可ファイルの強制的読み込み ON/OFF");
      // Ctrl キー + [FN]
      text.AppendLine("Ctrl + F4: テキストの読み込み ON/OFF");
      text.AppendLine("Ctrl + F5: 背景色を黒にする");
      text.AppendLine("Ctrl + F6: 背景色を灰色にする");
      text.AppendLine("Ctrl + F7: 背景色を白にする");
      text.AppendLine("Ctrl + F8: 背景色を自分で設定する");
      text.AppendLine("Ctrl + F9: 読み込み可能な画像ファイルの拡張子を設定");
      text.AppendLine("Ctrl + F10: 読み込み可能なテキストファイルの拡張子を設定");
      text.AppendLine("Ctrl + F12: ボーダー表示の ON/OFF");
      // Ctrl キー
      text.AppendLine("Ctrl + N: 何も表示しない状態にする");
      text.AppendLine("Ctrl + O: ファイルを開く");
      text.AppendLine("Ctrl + S: 画像を保存");
      text.AppendLine("Ctrl + 1: ソート\u3000作成日");
      text.AppendLine("Ctrl + 2: ソート\u3000更新日");
      text.AppendLine("Ctrl + 3: ソート\u3000アクセス日");
      text.AppendLine("Ctrl + 4: ソート\u3000サイズ");
      text.AppendLine("Ctrl + 5: ソート\u3000名前");
      text.AppendLine("Ctrl + 6: ソート\u3000拡張子");
      text.AppendLine("Ctrl + 0: ソート\u3000無し");
      text.AppendLine("Ctrl + -: 昇順ソート、降順ソートの切り替え");

      textBox.Text = text.ToString();
      // Focus goes to the text box so key presses reach textBox_KeyUp, where Alt+Q is caught.
      textBox.Select();
    }

    /// <summary>
    /// Cancelling a user close and hiding keeps the form and its text alive for reuse; closes for
    /// other reasons, such as application shutdown, go ahead.
    /// </summary>
    private void Help_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (e.CloseReason == CloseReason.UserClosing)
      {
        e.Cancel = true;
        Visible = false;
      }
    }

    /// <summary>
    /// The list binds Alt+Q to quitting the program, but here it only hides help. It fires on key
    /// release and checks only the Alt flag, so holding Ctrl or Shift as well still hides.
    /// </summary>
    private void textBox_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Q && e.Alt)
      {
        Visible = false;
      }
    }
  }
}
