namespace E2Explorer
{
	using System;
	using System.Web;
	using System.Windows.Forms;

	/// <summary>
	/// This class manages client notifications
	/// </summary>
	public class Notification
	{
		/// <summary>
		/// Notification types used to determine which status icon to use for a message
		/// </summary>
		public enum NotificationType {
			/// <summary>Success Message</summary>
			Good=0,
			/// <summary>Neutral Message</summary>
			Neutral=1,
			/// <summary>Error Message</summary>
			Bad=2
		}

		private bool isDisplayed=false;
		private string guid=String.Empty;
		private string message=String.Empty;
		private DateTime editTime=DateTime.Now;
		private NotificationType type=NotificationType.Neutral;

		/// <summary>
		/// Notification constructor
		/// </summary>
		public Notification() {
			// assign a guid to this notification (used to delete it, etc)
			guid=DataFormatter.GenerateGuid();
		}

		/// <summary>
		/// Notification constructor
		/// </summary>
		/// <param name="message">Notification message</param>
		public Notification(string message) : this(message, NotificationType.Neutral) {}

		/// <summary>
		/// Notification constructor
		/// </summary>
		/// <param name="message">Notification message</param>
		/// <param name="type">Notification type</param>
		public Notification(string message, NotificationType type) : this() {
			// Going through the properties trims the message, stamps EditTime, and keeps the guid
			// that this() assigned.
			Message=message;
			Type=type;
		}

		/// <summary>
		/// Get the guid for this notification
		/// </summary>
		public string Guid {
			get { return guid; }
		}
		
		/// <summary>
		/// Get/Set the message of this notification
		/// </summary>
		public string Message {
			get {
				return message;
			}
			set {
				// Null is ignored and keeps the old message and time. Any other value is trimmed
				// and restamps EditTime, so sorting follows the latest change.
				if (value!=null) {
					message=value.Trim();
					editTime=DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Notification type
		/// </summary>
		public NotificationType Type {
			get {
				return type;
			}
			set {
				type=value;
			}
		}

		/// <summary>
		/// Get/Set edit time for sorting
		/// </summary>
		public DateTime EditTime {
			get {
				return editTime;
			}
			set {
				editTime=value;
			}
		}

		/// <summary>
		/// Get/Set whether or not this notification has been displayed
		/// </summary>
		public bool IsDisplayed {
			get {
				return isDisplayed;
			}
			set {
				isDisplayed=value;
			}
		}

		/// <summary>
		/// Gest the HTML of this notification
		/// </summary>
		/// <returns>HTML representation of this notification</returns>
		public string GetHtml() {
			// Rendering marks the notification as displayed even if the caller discards the HTML.
			isDisplayed=true;
			// The "G" format gives the enum name, so the CSS class is NotificationGood,
			// NotificationNeutral or NotificationBad. The guid ties the element id to its delete
			// link.
			return "<li class=\"Notification"+type.ToString("G")+"\">"+DataFormatter.ParseLinks(message)+"<span class=\"NotificationTime\">"+EditTime.ToShortTimeString()+" (<span id=\"id_"+Guid+"\"><a href=\"myapp://blank.htm?op=delnot&amp;guid="+Guid+"\" onclick=\"ClearNotification('"+Guid+"');\">Clear</a></span>)</span></li>\r\n";
		}
	}
}
