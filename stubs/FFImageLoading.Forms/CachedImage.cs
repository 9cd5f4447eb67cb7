// Stand-in for FFImageLoading.Forms CachedImage: only the members TrainingProgramPRO calls.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// A view showing an image source, with the placeholders shown while it loads or when it
    /// fails. Source is set from any thread (BindableObject allows it) and may be bound.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: OnImageSourceChanged);

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: OnImageSourceChanged);

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: OnImageSourceChanged);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        /// <summary>Applied in order to the loaded image; XAML adds to this list.</summary>
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var source in new[] { Source, LoadingPlaceholder, ErrorPlaceholder })
                if (source != null)
                    SetInheritedBindingContext(source, BindingContext);
        }

        // An image source is an Element of its own; it takes this view's BindingContext, as
        // Forms' Image does for its Source.
        static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is ImageSource source)
                SetInheritedBindingContext(source, bindable.BindingContext);
        }
    }
}
