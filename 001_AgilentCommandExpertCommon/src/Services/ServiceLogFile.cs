#region

using System;
using System.IO;
using System.Text;

#endregion

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    ///     Creates the log file and operates on the file.
    ///     This class should not be used by anyoneelse;
    ///     The purpose of this class is to hide the details of creating a log file.
    /// </summary>
    public class ServiceLogFile
    {
        /// <summary>
        ///     Creates the log file.
        /// </summary>
        public ServiceLogFile(string fileName)
        {
            // fileName is joined to the per-user directory with a backslash, so it should be a
            // bare name; "run.log" lands directly inside that directory. LogFilePath can still be
            // reassigned afterwards.
            LogFilePath = LogDirectory + @"\" + fileName;
        }


        #region Helper Methods to Write to Log File

        /// <summary>
        ///     Returns the path to the log file.
        /// </summary>
        public string LogFilePath { get; set; }

        /// <summary>
        ///     Returns the directory where the log file resides
        /// </summary>
        public string LogDirectory
        {
            // This is computed on every read and is not cached.
            get { return Helper.DataFileDirectoryPerUser("", true); }
        }

        /// <summary>
        ///     Deletes the log file
        /// </summary>
        public void DeleteLogFile()
        {
            // Any failure is swallowed, so the caller cannot tell whether the file is really gone.
            try
            {
                FileUtilities.DeleteFile(LogFilePath);
            }
            catch (Exception)
            {
                // We should only get here since the file may not exist
            }
        }

        /// <summary>
        ///     Clears the contents of the log file
        /// </summary>
        public void ClearLogFile()
        {
            // Deleting and then opening with FileMode.Create leaves an empty file. Closing
            // releases the handle at once.
            DeleteLogFile();
            FileStream logfileRef = OpenLogFile();
            if (logfileRef == null)
            {
                return;
            }
            logfileRef.Close();
        }

        /// <summary>
        ///     Writes to the log file. Over writes whatever is in the file.
        /// </summary>
        /// <param name="text">The text to write.</param>
        public void WriteLogFile(string text)
        {
            FileStream logfileRef = null;
            StreamWriter writerRef = null;
            try
            {
                logfileRef = OpenLogFile();
                if (logfileRef == null)
                {
                    return;
                }
                // Closing this writer in the finally block also closes logfileRef.
                writerRef = new StreamWriter(logfileRef);
                writerRef.Write(text);
                writerRef.Flush();
            }
            catch (Exception)
            {
                // We should not get here
            }
            finally
            {
                if (writerRef != null)
                {
                    writerRef.Close();
                }
            }
        }

        /// <summary>
        ///     Appends to the log file.
        /// </summary>
        /// <param name="text">The text to append.</param>
        public void AppendLogFile(string text)
        {
            FileStream logfileRef = null;
            StreamReader readerRef = null;
            StreamWriter writerRef = null;
            try
            {
                logfileRef = OpenLogFile(FileMode.OpenOrCreate);
                if (logfileRef == null)
                {
                    return;
                }
                readerRef = new StreamReader(logfileRef);
                string content = readerRef.ReadToEnd();
                if (content == null)
                {
                    content = string.Empty;
                }
                if (content.Length != 0)
                {
                    content += Environment.NewLine; // Add the last new line
                }
                content += text; // Add new text to the content
                logfileRef.Position = 0; // Rewrite from the start, since content holds the old text too
                writerRef = new StreamWriter(logfileRef);
                writerRef.Write(content);
                writerRef.Flush();
            }
            catch (Exception)
            {
                // We should not get here
            }
            finally
            {
                if (writerRef != null)
                {
                    writerRef.Close();
                }
            }
        }

        /// <summary>
        ///     Writes an Exception to the Log File.
        /// </summary>
        /// <param name="e">The exception to write.</param>
        public void WriteLogFile(Exception e)
        {
            // A null exception writes nothing and leaves the existing file untouched.
            if (e == null)
            {
                return;
            }
            var builder = new StringBuilder();
            try
            {
                AppendExceptionMessage("Main Exception", builder, e);
                // This walks the whole InnerException chain, outermost first, so every cause gets
                // its own titled block in order.
                for (Exception e2 = e.InnerException; e2 != null; e2 = e2.InnerException)
                {
                    AppendExceptionMessage("Inner Exception", builder, e2);
                }
                WriteLogFile(builder.ToString());
            }
            catch (Exception)
            {
                // Not good to get here, but at least we tried
            }
        }

        /// <summary>
        ///     Reads the contents of the file.
        /// </summary>
        /// <returns>The file's text, or null if the file does not exist.</returns>
        public string ReadContents()
        {
            // Unlike the write methods, exceptions from reading are not caught here.
            if (File.Exists(LogFilePath))
            {
                return File.ReadAllText(LogFilePath);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        ///     Appends a text containing the Exception to the Log File.
        /// </summary>
        /// <param name="e">The exception to append.</param>
        public void AppendLogFile(Exception e)
        {
            // The leading newline below separates this block from earlier text.
            if (e == null)
            {
                return;
            }
            var builder = new StringBuilder();
            try
            {
                builder.Append(Environment.NewLine);

                AppendExceptionMessage("Main Exception", builder, e);
                for (Exception e2 = e.InnerException; e2 != null; e2 = e2.InnerException)
                {
                    AppendExceptionMessage("Inner Exception", builder, e2);
                }
                AppendLogFile(builder.ToString());
            }
            catch (Exception)
            {
                // Not good to get here, but at least we tried
                ServiceNotification.NotifyPopupMessage(this, builder.ToString());
            }
        }

        /// <summary>
        /// FileMode.Create, the default, creates the file if it is absent and empties it if it exists;
        /// FileMode.OpenOrCreate keeps what is there. FileShare.Write lets other handles open the file
        /// for writing only while this one is open.
        /// </summary>
        protected FileStream OpenLogFile(FileMode mode = FileMode.Create)
        {
            return new FileStream(LogFilePath, mode, FileAccess.ReadWrite, FileShare.Write);
        }

        protected void AppendExceptionMessage(string title, StringBuilder builder, Exception e)
        {
            // This gives a block like "Inner Exception (IOException)", then the message, a blank
            // line, the stack trace and another blank line. An exception that was never thrown has
            // a null StackTrace, which appends nothing.
            builder.AppendFormat("{0} ({1})", title, e.GetType().Name);
            builder.Append(Environment.NewLine);
            builder.Append(e.Message);
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
            builder.Append(e.StackTrace);
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
        }

        #endregion
    }
}
