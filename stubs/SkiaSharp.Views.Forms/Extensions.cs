// Stand-in for SkiaSharp.Views.Forms' colour conversion: only the member TrainingProgramPRO calls.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        /// <summary>Forms' 0..1 components as 0..255 bytes; Color.Default (all -1) becomes transparent black.</summary>
        public static SKColor ToSKColor(this Color color) =>
            new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));

        static byte ToByte(double component) => (byte)Math.Round(Math.Clamp(component, 0, 1) * 255);
    }
}
