/*
 * String constants naming the fields of a client message: its element, recipient, sender, subject,
 * body, and creation and send times.
 */
namespace Brareza.NS.ClientMessaging
{
	internal static class ClientMessageConstants
	{
		public const string Message = "message";
		public const string To = "to";
		public const string Subject = "subject";
		public const string From = "from";
		public const string DateCreated = "dateCreated";
		public const string DateSent = "dateSent";
		public const string Body = "body";
	}
}
