/*
 * Declares UI operations: error and yes/no dialogs, a notification window, and an embedded
 * WebBrowser with navigation.
 */
using System.Windows.Forms;

namespace E2Explorer
{
	public interface IUserInterface
	{
		void DisplayErrorMessage(string message, string caption);
		DialogResult DisplayYesNoDialog(string message, string caption);
		WebBrowser WebBrowser { get; }
		void Navigate(object url);
		void DisplayNotificationWindow(string message);
	}
}
