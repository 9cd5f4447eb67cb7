// Stand-in for FFImageLoading's transformation interface: what CachedImage.Transformations holds.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        /// <summary>Names the transformation, as part of a cached image's key.</summary>
        string Key { get; }
    }
}
