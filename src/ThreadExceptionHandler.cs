using System;
using System.Windows.Forms;
using System.Threading;
using TeltaDex.Properties;

namespace TeltaDex
{
  internal class ThreadExceptionHandler
  {  // Presents an error message to the user
    public static void SetThreadExceptionHandler()
    {
      // CatchException sends UI thread exceptions to Application.ThreadException instead of
      // letting them close the process.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

      new ThreadExceptionHandler();

      Application.ThreadException += ApplicationThreadException;
    }

    private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
    {
      try
      {
        // The report is sent before the dialog, so it goes out whatever the user picks. It is
        // skipped when offline.
        SendExceptionToServer(e.Exception);
        DialogResult result = ShowThreadExceptionDialog(e.Exception);

        // Exits the program when the user clicks Abort.
        if(result != DialogResult.Abort)
        {
          return;
        }

        // Data is saved before the program exits.
        if(Global.MainWindow != null)
        {
          Global.MainWindow.Save();
        }

        Application.Exit();
      }
      catch
      {
        // Fatal error, terminate program
        try
        {
          MessageBox.Show(
              Resources.ThreadExceptionHandler_FatalError,
              Resources.ThreadExceptionHandler_FatalError,
              MessageBoxButtons.OK,
              MessageBoxIcon.Stop);
        }
        finally
        {
          if(Global.MainWindow != null)
          {
            Global.MainWindow.Save();
          }
          Application.Exit();
        }
      }
    }

    /// <summary>
    /// Creates and displays the error message.
    /// The method can be adopted to report to the programmer in case of
    /// an error in the .NET UI library.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <returns>The dialog result, which determines how to proceed</returns>
    private static DialogResult ShowThreadExceptionDialog(Exception ex)
    {
      string errorMessage = "Unhandled Exception:\r\n" + ex.Message;
      // Abort closes the program. Retry and Ignore both keep it running.
      return MessageBox.Show(
        errorMessage,
        Resources.ThreadExceptionHandler_ShowThreadExceptionDialog_Application_Error,
        MessageBoxButtons.AbortRetryIgnore,
        MessageBoxIcon.Stop);
    }

    private static void SendExceptionToServer(Exception ex)
    {
      if(!NetworkStatus.IsAvailable)
      {
        return;
      }

      ErrorLogSender errSender = new ErrorLogSender(ex);
      errSender.SendLog();
    }
  }
}
