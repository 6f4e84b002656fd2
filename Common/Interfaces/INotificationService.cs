namespace Common.Interfaces
{
    /// <summary>
    /// Service that manages showing different types of notifications to the user.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Shows a message with a green check mark
        /// </summary>
        /// <param name="message">The message to show</param>
        void NotifySuccess(string message);

        /// <summary>
        /// Shows a message with an info icon
        /// </summary>
        /// <param name="message">the message to show</param>
        void NotifyInfo(string message);

        /// <summary>
        /// Shows a message with a yellow warning sign icon
        /// </summary>
        /// <param name="message">the message to show</param>
        void NotifyWarning(string message);

        /// <summary>
        /// Shows a message with a red error icon
        /// </summary>
        /// <param name="message">the message to show</param>
        void NotifyFail(string message);
    }
}
