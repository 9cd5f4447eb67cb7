// Stand-in for HtmlLabel.Forms.Plugin's older namespace, which TrainingProgramPRO imports without using it.
using Xamarin.Forms;

namespace HtmlLabel.Forms.Plugin.Abstractions
{
    public static class HtmlLabelDefaults
    {
        /// <summary>The link colour when none is set: the platform's default.</summary>
        public static readonly Color LinkColor = Color.Default;
    }
}
