/*
 * Bundles the originating work item with a title-change flag and optional alert text.
 */
namespace Brivirel.Models.HubWorks
{
  public class ProjectNotificationEventArgs
  {
    /// <summary>
    /// Fixed at construction; only this class can reassign it.
    /// </summary>
    public WorkInfoBase Sender { get; private set; }
    public bool TitleChanged { get; set; } = false;
    public string AlertMessage { get; set; }
    public ProjectNotificationEventArgs(WorkInfoBase sender)
    {
      Sender = sender;
    }
  }
}
