// Stand-in for Syncfusion.Licensing: only the call TrainingProgramPRO makes; it grants and stores nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Takes the key and returns; no licence is made, checked or kept.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
