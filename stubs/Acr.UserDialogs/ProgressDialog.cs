// Stand-in for Acr.UserDialogs' progress dialog: only the members TrainingProgramPRO calls.
namespace Acr.UserDialogs
{
    public interface IProgressDialog
    {
        void Show();
        void Hide();
    }

    /// <summary>
    /// A loading overlay reduced to its shown/hidden state. Show and Hide may come in any
    /// order, any number of times, from any thread.
    /// </summary>
    public sealed class ProgressDialog : IProgressDialog
    {
        volatile bool isShowing;

        public ProgressDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public bool IsShowing => isShowing;

        public void Show() => isShowing = true;

        public void Hide() => isShowing = false;
    }
}
