/*
 * Turns a MailMessage into .eml file content. SmtpClient "sends" it into a private pickup folder,
 * and the single file written there is copied into the caller's stream. SaveMailMessage is a thin
 * file wrapper around ToFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;

namespace GALVATRA.CompetitionSystem.BLL.Extension
{
    public static class MailMessageExtensions
    {
        /// <summary>
        /// Saves the mail message to a file.
        /// </summary>
        /// <param name="mailMessage">The mail message.</param>
        /// <param name="filePath">The file path.</param>
        public static void SaveMailMessage(this MailMessage mailMessage, string filePath)
        {
            // FileMode.Create overwrites and truncates any existing file at the path.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                mailMessage.ToFile(fileStream);
            }
        }

        /// <summary>
        /// Write a mail message to a stream.
        /// </summary>
        public static void ToFile(this MailMessage mailMessage, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            using (var client = new SmtpClient())
            {
                var tempGuid = Guid.NewGuid();
                // The folder is the temp path, then the executing assembly's name, then a fixed
                // subfolder, then a fresh Guid per call. Each call therefore gets its own empty
                // folder, and Single below sees only this message's file.
                var tempTop = Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name);
                var tempDir = Path.Combine(tempTop, "MailMessageToEMLTemp");
                tempDir = Path.Combine(tempDir, tempGuid.ToString());

                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                client.UseDefaultCredentials = true;
                // With SpecifiedPickupDirectory, Send writes the message as a file into
                // PickupDirectoryLocation instead of contacting a mail server.
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = tempDir;
                client.Send(mailMessage);

                // Single throws if the folder holds zero files or several.
                string fileName = Directory.GetFiles(tempDir).Single();

                using (var fileStream = new FileStream(fileName, FileMode.Open))
                {
                    fileStream.CopyTo(stream);
                }

                // Removes only the per-call Guid folder and its file; the shared parent folders
                // stay.
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
        }
    }
}
