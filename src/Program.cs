/*
 * Starts the main window on an STA thread. If an exception escapes the message loop, it is shown
 * in a message box and a report with the full inner-exception chain is appended to error.log in
 * the current directory.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace E2Explorer {
  static class Program {
    [STAThread]
    static void Main() {
      // Both calls must come before the first form is created; SetCompatibleTextRenderingDefault
      // throws once a window exists.
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      try {
        Application.Run(new FormMain());
      }
      catch (Exception ex) {
        MessageBox.Show("FATAL ERROR: Program Closing. Please send error.log to errorreports@mailhost.example\n\n" +
                        ex.Message + "\n" + ex.StackTrace);
        StringBuilder output = new StringBuilder();
        output.Append("Date:             \t" + DateTime.Now + "\r\n" +
                      "Node ID:          \t0\r\n" +
                      "Title:            \tFATAL ERROR\r\n" +
                      "Custom Message:   \tFATAL ERROR\r\n" +
                      "Exception Message:\t" + ex.Message + "\r\n" +
                      "Stack Trace:\r\n" + ex.StackTrace + "\r\n");

        Exception activeException = ex;
        int nestedExceptionCounter = 0;
        // Each inner exception is logged with its nesting level, starting at 1; a null stack trace
        // becomes empty, and a tab is inserted before every line break.
        while (activeException.InnerException != null) {
          nestedExceptionCounter++;
          activeException = activeException.InnerException;
          output.Append("\r\n\t" +
                        "Inner Exception: Level " + nestedExceptionCounter + "\r\n" +
                        "------------------------------------------\r\n" +
                        "Exception Message:\t" + activeException.Message + "\r\n" +
                        "Stack Trace:\r\n" + (activeException.StackTrace ?? string.Empty).Replace("\r\n", "\t\r\n"));
        }

        output.Append("--------------------------------------------------------------------------------\r\n\r\n");
        // A failure to write the log is swallowed so that the handler itself never throws.
        try {
          File.AppendAllText(Directory.GetCurrentDirectory() + @"\error.log", output.ToString());
        }
        catch (Exception) {}
      }
    }
  }
}
