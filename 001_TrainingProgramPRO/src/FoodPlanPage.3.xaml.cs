namespace TrainingProgramPRO
{
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    public partial class FoodPlanPage : ContentPage
    {
    }
}
