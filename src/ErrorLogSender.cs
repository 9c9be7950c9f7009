/*
 * Builds a plain-text error report from an exception and its inner exceptions, then emails it
 * through EmailSender. The constructor stores the exception. SendLog writes user, OS and product
 * lines first, then one block per exception from outermost to innermost, each block indented one
 * tab deeper than the one before.
 */
using System;
using System.Linq;
using QiHe.CodeLib.Net;

namespace TeltaDex
{
    class ErrorLogSender
    {
        private Exception ex;
        public ErrorLogSender(Exception ex)
        {
            this.ex = ex;
        }

        public void SendLog()
        {
            string msg = "User: " + Environment.UserName + Environment.NewLine;
            msg += "OS: " + Environment.OSVersion.VersionString + Environment.NewLine;
            msg += "Product: Batch PDF Encrypt " + Environment.NewLine;
            string errorLog = string.Empty;

            string indent = string.Empty;

            // The loop advances the ex field itself, so after SendLog it is null and a second call
            // sends only the header lines.
            while (ex != null)
            {
                errorLog += indent+ "Message: " + ex.Message + Environment.NewLine
                    + indent+ "StackTrace: " + ex.StackTrace + Environment.NewLine
                    + indent+ "TargetSite: " + ex.TargetSite + Environment.NewLine
                    + indent+ "Source: " + ex.Source + Environment.NewLine
                    + indent+ "Data: " + string.Join(", ", ex.Data.Keys.Cast<object>().Select(key => key + "=" + ex.Data[key])) + Environment.NewLine;
                indent += "\t";
                ex = ex.InnerException;
            }
            msg += errorLog;
            EmailSender.Send("feedback@pdftools.example", "support@pdftools.example", "Batch PDF Encrypt Error Report", msg);
        } 
    }
}
