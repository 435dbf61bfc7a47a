/*
 * Holds one saved message with a privacy flag and an id. The text is trimmed and null is ignored,
 * and DateSent defaults to the moment the object is created.
 */
using System;

namespace E2Explorer
{
	public class SavedMessage
	{
		private bool isPrivate;
		private int messageId;
		private string message = String.Empty;
		private DateTime dateSent = DateTime.Now;

		public SavedMessage()
		{
		}

		public bool IsPrivate
		{
			get { return isPrivate; }
			set { isPrivate = value; }
		}

		public int MessageId
		{
			get { return messageId; }
			set { messageId = value; }
		}

		public string Message
		{
			get { return message; }
			set { if (value != null) message = value.Trim(); }
		}

		public DateTime DateSent
		{
			get { return dateSent; }
			set { dateSent = value; }
		}
	}
}
