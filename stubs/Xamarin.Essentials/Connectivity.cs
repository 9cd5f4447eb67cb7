// Stand-in for Xamarin.Essentials Connectivity: only the members TrainingProgramPRO calls.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public static class Connectivity
    {
        static volatile NetworkAccess access = NetworkAccess.Internet;

        /// <summary>The phone's network state; Internet unless the phone or a test switched it.</summary>
        public static NetworkAccess NetworkAccess => access;

        /// <summary>Stand-in switch: lets the phone stand-in or a test take the network away or give it back.</summary>
        public static void SetNetworkAccess(NetworkAccess value) => access = value;
    }
}
