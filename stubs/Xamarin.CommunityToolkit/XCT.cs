// Stand-in for Xamarin.CommunityToolkit.Helpers XCT: the Init call TrainingProgramPRO's Android head makes.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>Nothing needs setting up for the stand-in toolkit.</summary>
        public static void Init()
        {
        }
    }
}
