using System.Drawing;
using System.Drawing.Imaging;

namespace WhatWatchersWant {
    interface IAsyncDrawee : System.IDisposable {
        Rectangle Rectangle { get; }
        /// <summary>
        /// Null when the drawee cannot animate; otherwise whether its animation is running.
        /// </summary>
        bool? Animation { get; }
        int Frame { get; set; }
        int NumberFrames { get; }

        /// <summary>
        /// Calc is declared apart from Draw, so drawing can use results computed earlier.
        /// </summary>
        void Calc();
        void Draw(Graphics g, Rectangle dist);
        void Draw(Graphics g, RectangleF dist, RectangleF src);
        void RotateFlip(RotateFlipType type);
        void Save(string filename, ImageFormat format);
        void Animate();
        void StopAnimate();
	}
}
