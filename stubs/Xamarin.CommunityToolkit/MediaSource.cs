// Stand-in for Xamarin.CommunityToolkit.Core MediaSource: only the members TrainingProgramPRO calls.
using System;

namespace Xamarin.CommunityToolkit.Core
{
    public abstract class MediaSource
    {
        /// <summary>An absolute address; a relative one throws UriFormatException.</summary>
        public static MediaSource FromUri(string uri) => new UriMediaSource { Uri = new Uri(uri, UriKind.Absolute) };

        public static MediaSource FromFile(string file) => new FileMediaSource { File = file };
    }

    public sealed class UriMediaSource : MediaSource
    {
        public Uri Uri { get; set; }
    }

    public sealed class FileMediaSource : MediaSource
    {
        public string File { get; set; }
    }
}
