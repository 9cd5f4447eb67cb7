// Stand-in for FFImageLoading.Svg.Forms: the namespace TrainingProgramPRO imports; nothing of it is called.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>A CachedImage meant for SVG sources.</summary>
    public class SvgCachedImage : CachedImage
    {
    }
}
