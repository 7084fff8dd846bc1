/*
 * Mutable holder for one clickable button's area, label, colour, font, icon flag, click action and
 * visibility.
 */
using System;
using System.Drawing;

namespace StardevLauncher
{
    sealed class PixelButton
    {
        public RectangleF Bounds;
        public string Text;
        public Color Face;
        public Font Font;
        public bool PlayIcon;
        public Action OnClick;
        public bool Visible = true;
        public bool Enabled = true;
    }
}
