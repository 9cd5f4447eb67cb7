// Stand-in for Plugin.LocalNotification: only the members TrainingProgramPRO calls; notifications are kept, not shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.LocalNotification
{
    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
    }

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
    }

    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; } = new NotificationService();

        /// <summary>The phone's notification channel; here there is nothing to set up.</summary>
        public static bool CreateNotificationChannel() => true;
    }

    /// <summary>
    /// Keeps scheduled notifications in a list (a new request replaces one with the same id) and
    /// prints each scheduling and cancelling. Safe to call from any thread.
    /// </summary>
    public sealed class NotificationService : INotificationService
    {
        readonly List<NotificationRequest> scheduled = new List<NotificationRequest>();

        /// <summary>The notifications scheduled and not cancelled, in scheduling order.</summary>
        public IReadOnlyList<NotificationRequest> Scheduled
        {
            get { lock (scheduled) return scheduled.ToArray(); }
        }

        public Task<bool> Show(NotificationRequest request)
        {
            if (request == null)
                return Task.FromResult(false);
            lock (scheduled)
            {
                scheduled.RemoveAll(n => n.NotificationId == request.NotificationId);
                scheduled.Add(request);
            }
            Console.WriteLine($"[notification] scheduled #{request.NotificationId} {request.Title} at {request.Schedule?.NotifyTime:yyyy-MM-dd HH:mm}");
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            foreach (int id in notificationIdList ?? new int[0])
            {
                int removed;
                lock (scheduled)
                    removed = scheduled.RemoveAll(n => n.NotificationId == id);
                if (removed > 0)
                    Console.WriteLine($"[notification] cancelled #{id}");
            }
            return true;
        }
    }
}
