// Stand-in for SkiaSharp.Views.Forms SKCanvasView: only the members TrainingProgramPRO calls; it paints into a real SkiaSharp surface.
using System;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// A view drawn by its PaintSurface handlers. Each InvalidateSurface hands them a fresh
    /// raster surface the size of the view in pixels (300 x 300 before the view has a size).
    /// </summary>
    public class SKCanvasView : View
    {
        const int DefaultPixels = 300;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var handler = PaintSurface;
            if (handler == null)
                return;
            double density = DeviceDisplay.MainDisplayInfo.Density;
            int width = Width > 0 ? (int)Math.Ceiling(Width * density) : DefaultPixels;
            int height = Height > 0 ? (int)Math.Ceiling(Height * density) : DefaultPixels;
            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
                handler(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
