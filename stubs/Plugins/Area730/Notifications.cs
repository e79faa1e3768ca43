// Stand-in for the Area730 Android local notifications plug-in (Area730.Notifications): nothing reaches a phone; scheduled notifications are kept in a list.
using System.Collections.Generic;

namespace Area730.Notifications
{
  /// <summary>A notification ready to schedule: id, texts and the delay in milliseconds.</summary>
  public class Notification
  {
    public int Id { get; private set; }
    public string Title { get; private set; }
    public string Body { get; private set; }
    public long DelayMs { get; private set; }

    internal Notification(int id, string title, string body, long delayMs)
    {
      Id = id;
      Title = title;
      Body = body;
      DelayMs = delayMs;
    }
  }

  public class NotificationBuilder
  {
    private readonly int id;
    private readonly string title;
    private readonly string body;
    private long delayMs;

    public NotificationBuilder(int id, string title, string body)
    {
      this.id = id;
      this.title = title;
      this.body = body;
    }

    public NotificationBuilder setDelay(long delayMs)
    {
      this.delayMs = delayMs;
      return this;
    }

    public Notification build()
    {
      return new Notification(id, title, body, delayMs);
    }
  }

  public static class AndroidNotifications
  {
    /// <summary>The pending notifications, in the order they were scheduled.</summary>
    public static readonly List<Notification> Scheduled = new List<Notification>();

    /// <summary>A notification with the id of a pending one replaces it.</summary>
    public static void scheduleNotification(Notification notification)
    {
      Scheduled.RemoveAll(n => n.Id == notification.Id);
      Scheduled.Add(notification);
    }

    /// <summary>Cancels every pending notification.</summary>
    public static void cancelAll()
    {
      Scheduled.Clear();
    }

    /// <summary>Removes the notifications already shown; none is ever shown here.</summary>
    public static void clearAll()
    {
    }
  }
}
