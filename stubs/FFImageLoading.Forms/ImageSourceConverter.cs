// Stand-in for FFImageLoading.Forms ImageSourceConverter: only the members TrainingProgramPRO calls.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>Turns a file name or an absolute URL into an image source.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
    }
}
