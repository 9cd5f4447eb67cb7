// Stand-in for Xamarin.Essentials Browser and Email: only the members TrainingProgramPRO calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    /// <summary>Opening a page prints it and keeps it in <see cref="Opened"/> instead of starting a browser.</summary>
    public static class Browser
    {
        static readonly List<Uri> opened = new List<Uri>();

        /// <summary>The addresses opened so far, oldest first.</summary>
        public static IReadOnlyList<Uri> Opened
        {
            get { lock (opened) return opened.ToArray(); }
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
                return Task.FromException(new ArgumentNullException(nameof(uri)));
            lock (opened)
                opened.Add(uri);
            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    /// <summary>Composing a mail prints it and keeps it in <see cref="Composed"/> instead of opening a mail app.</summary>
    public static class Email
    {
        static readonly List<EmailMessage> composed = new List<EmailMessage>();

        /// <summary>The messages composed so far, oldest first.</summary>
        public static IReadOnlyList<EmailMessage> Composed
        {
            get { lock (composed) return composed.ToArray(); }
        }

        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
                return Task.FromException(new ArgumentNullException(nameof(message)));
            lock (composed)
                composed.Add(message);
            Console.WriteLine($"[email] to={string.Join(",", message.To ?? new List<string>())} subject={message.Subject} body={message.Body}");
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
