// Stand-in for Xamarin.Forms.Svg SvgImageSource: only the members TrainingProgramPRO calls.
using Xamarin.Forms;

namespace Xamarin.Forms.Svg
{
    /// <summary>
    /// An SVG icon for an Image: the SVG's own source (an address or file, usually bound), drawn
    /// Width units wide and tinted with Color. The hosting Image passes its BindingContext on,
    /// so bindings on Source resolve against the Image's item.
    /// </summary>
    public class SvgImageSource : ImageSource
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SvgImageSource), null, propertyChanged: OnSvgChanged);

        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(SvgImageSource), 0.0, propertyChanged: OnSvgChanged);

        public static readonly BindableProperty HeightProperty =
            BindableProperty.Create(nameof(Height), typeof(double), typeof(SvgImageSource), 0.0, propertyChanged: OnSvgChanged);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SvgImageSource), Color.Default, propertyChanged: OnSvgChanged);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public override bool IsEmpty => Source == null || Source.IsEmpty;

        // Tells the hosting Image that what it shows has changed.
        static void OnSvgChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((SvgImageSource)bindable).OnSourceChanged();
    }
}
