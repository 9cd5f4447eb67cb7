// Stand-in for Xamarin.Essentials DeviceDisplay and DeviceInfo: only the members TrainingProgramPRO calls.
namespace Xamarin.Essentials
{
    /// <summary>Screen size in pixels and the pixels per device-independent unit.</summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        static volatile bool keepScreenOn;

        /// <summary>A portrait phone screen: 1080 x 1920 pixels at density 2.75.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 2.75);

        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set => keepScreenOn = value;
        }
    }

    public enum DeviceIdiom
    {
        Unknown,
        Phone
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }
}
