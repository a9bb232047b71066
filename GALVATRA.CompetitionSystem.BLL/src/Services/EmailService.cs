/*
 * Queues, sends and removes outgoing email tasks. CreateEmailTask stores a task whose ObjectId is
 * the user id; GetOpenTasks returns unsent tasks, and SendEmail handles one of them by resolving
 * its template and calling SendEmailToUser. SendEmailToUser loads the user and picks a language,
 * builds the message with CreateEmail and FillPlaceholders, then sends and/or archives it as the
 * app settings allow. A true result marks the task sent, while failures are written to the task by
 * SetErrorInfo. Each method opens its own CompetitionSystemContext, so the task state each one
 * changes is saved before it returns.
 */
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Enum;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using MsgReader.Outlook;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    public class EmailService : BaseService
    {
        /// <summary>
        /// Only queues the mail; nothing is sent here. The Guid is made in code, so the task has
        /// its key before it is saved, and ObjectId carries the user id that SendEmailToUser loads
        /// later.
        /// </summary>
        public void CreateEmailTask(BE.Enum.EmailTemplate templateId, string toEmail, long currentUserId)
        {
            var emailTask = new EmailTask()
            {
                Id = Guid.NewGuid(),
                ObjectId = currentUserId,
                Comment = String.Empty,
                TemplateId = (int)templateId,
                Created = DateTime.Now.ToUniversalTime(),
                CreatedBy = currentUserId.ToString(),
                SuccessfullySent = false,
            };

            using (var db = new CompetitionSystemContext())
            {
                db.EmailTasks.Add(emailTask);

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Returns every unsent task whatever its RetryCount, since the query does not filter on
        /// retries.
        /// </summary>
        public List<EmailTask> GetOpenTasks()
        {
            using (var db = new CompetitionSystemContext())
            {
                db.BeginReadUncommited();

                // ToList runs the query while the context is still open, so the returned list can
                // be used after disposal.
                var returnValue = db.EmailTasks.Where(n => n.SuccessfullySent == false).ToList();

                db.EndReadUncommited();

                return returnValue;
            }
        }

        public void SendEmail(EmailTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // An unknown template id counts as a retry and is never marked sent, so it stays in
            // the open tasks.
            if (!(Enum.TryParse<BE.Enum.EmailTemplate>(task.TemplateId.ToString(CultureInfo.InvariantCulture), out BE.Enum.EmailTemplate templateId)))
            {
                var msg = "Unsupported template with id '{0}'. EmailTaskId: '{1}".Invariant(task.TemplateId, task.Id);
                this.LogError("SendEmail: " + msg);
                this.SetErrorInfo(task.Id, msg, true);
                return;
            }

            // The task id is passed on so SendEmailToUser can write its own errors to the task;
            // only a true result marks the task sent.
            if (this.SendEmailToUser(templateId, task.ObjectId, task.Id))
            {
                this.SetTaskAsSuccessfullySent(task.Id);
            }
        }

        /// <summary>
        /// Only sent tasks whose creation is at least 30 days before today's UTC midnight are
        /// removed; unsent tasks stay.
        /// </summary>
        public void DeleteOldEmailTasks()
        {
            using (var db = new CompetitionSystemContext())
            {
                int vaildTime = 30;
                // The cutoff is today's UTC midnight minus 30 days, so the result does not depend
                // on the time of day the cleanup runs.
                var deletionTime = DateTime.Now.ToUniversalTime().Date.AddDays(vaildTime * -1);

                var tasks = db.EmailTasks.Where(n => n.SuccessfullySent == true && n.Created <= deletionTime).ToList();
                // The rows are only marked for removal here; the SaveChanges below deletes them
                // all together.
                foreach (var task in tasks)
                {
                    db.EmailTasks.Remove(task);
                }

                db.SaveChanges();
            }
        }

        #region "Private methods"
        /// <summary>
        /// Two regex passes run over the text, the first for ${Key}, the second for the URL-encoded
        /// $%7bKey%7d. For example, with PasswordCode set to AB12, "Code: ${passwordcode}" becomes
        /// "Code: AB12". A null text makes Regex.Replace throw, which ends in the catch of
        /// SendEmailToUser.
        /// </summary>
        private static string FillPlaceholders(string text, Dictionary<string, string> values)
        {
            // Replaces ${Name} in the template, matching the key case-insensitively; unknown keys
            // become empty text.
            Regex r = new Regex(@"\${([^\}]+)\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var processed = r.Replace(text, match => {
                // FirstOrDefault on a dictionary gives a default KeyValuePair when nothing
                // matches, so a null Key means no match.
                var value = values.FirstOrDefault(n => string.Equals(n.Key, match.Groups[1].Value, StringComparison.CurrentCultureIgnoreCase));
                if (value.Key != null)
                {
                    return value.Value;
                }

                // Outlook may wrap a key in a spell-check span inside the braces; that form is
                // still matched and the value is bolded.
                var valueSpan = values.FirstOrDefault(n => string.Equals($"<span class=SpellE>{n.Key}</span>", match.Groups[1].Value, StringComparison.CurrentCultureIgnoreCase));
                if (valueSpan.Key != null)
                {
                    return $"<b style='mso-bidi-font-weight:normal'>{valueSpan.Value}</b>";
                }

                return string.Empty;
            });
            
            // Second pass for the URL-encoded form $%7bName%7d, found for example inside link
            // targets.
            r = new Regex(@"\$%7b([^\%]+)%7d", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // The key group stops at the first percent sign, so "$%7bPasswordCode%7d" matches with
            // the key PasswordCode.
            processed = r.Replace(processed, match => {
                var value = values.FirstOrDefault(n => string.Equals(n.Key, match.Groups[1].Value, StringComparison.CurrentCultureIgnoreCase));
                if (value.Key != null)
                {
                    return value.Value;
                }

                return string.Empty;
            });           
                
            return processed;
        }

        /// <summary>
        /// Returns true once the message is built and the enabled steps ran. When neither sending
        /// nor archiving is enabled it still returns true, so the task is marked sent. Any
        /// exception returns false after the error is recorded.
        /// </summary>
        private bool SendEmailToUser(BE.Enum.EmailTemplate templateId, long currentUserId, Guid taskId)
        {
            var error = string.Empty;

            try
            {
                using (var db = new CompetitionSystemContext())
                {
                    // With lazy loading off, Country and Role are filled only by the Include calls
                    // below; user.Country depends on them.
                    db.Configuration.LazyLoadingEnabled = false;

                    // Only active users are loaded; an inactive or missing user makes the next
                    // line throw, and the catch below records the error on the task.
                    var user = db.Users.Include("Country").Include("Role").FirstOrDefault(n => n.IsActive && n.Id == currentUserId);
                    var email = user.Email;
                    // Keys must match the placeholder names in the template, because
                    // FillPlaceholders replaces keys it cannot find with empty text.
                    var fillValues = new Dictionary<string, string>();

                    switch (templateId)
                    {
                        case BE.Enum.EmailTemplate.PasswordResetCode:
                            fillValues.Add("PasswordCode", user.PasswordCode);
                            break;
                        default:
                            error = "Unsupported email template! TemplateId: {0}".Invariant(templateId);
                            this.LogError("SendEmailToUser: " + error);
                            // A known but unhandled template logs the error without raising the
                            // retry count.
                            this.SetErrorInfo(taskId, error, false);
                            return false;
                    }

                    // German template for Germany and Austria, English for all other countries.
                    var language = "ENG";
                    // A user without a Country throws here, and the catch records it on the task.
                    if (user.Country.Iso3 == "DEU" || user.Country.Iso3 == "AUT")
                    {
                        language = "GER";
                    }

                    // CreateEmail throws when the template file is missing, and that error also
                    // ends in the catch below.
                    var mailMessage = this.CreateEmail(templateId, language, fillValues);

                    // When EmailOverride is set, all mail goes to its semicolon-separated
                    // addresses instead of the user.
                    var mailOverride = ConfigurationManager.AppSettings["EmailOverride"];
                    if (!string.IsNullOrEmpty(mailOverride))
                    {
                        // The override list is rebuilt without empty entries, e.g. "a;;b;" becomes
                        // "a;b".
                        email = string.Empty;

                        foreach (var item in mailOverride.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (!string.IsNullOrEmpty(email))
                            {
                                email += ";";
                            }

                            email += item;
                        }
                    }

                    // A missing SmtpFrom setting makes MailAddress throw before anything is sent.
                    mailMessage.From = new MailAddress(ConfigurationManager.AppSettings["SmtpFrom"]);
                    // The address string may hold several recipients separated by semicolons, and
                    // each one is added to To.
                    var emailTo = email.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in emailTo)
                    {
                        mailMessage.To.Add(item);
                    }

                    // Sending and archiving are switched separately, so mail can be archived
                    // without being sent.
                    if (ConfigurationManager.AppSettings["ActivateSendEmail"] == "true")
                    {
                        using (var client = new SmtpClient())
                        {
                            client.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["SmtpUser"], ConfigurationManager.AppSettings["SmtpPw"]);
                            client.Host = ConfigurationManager.AppSettings["SmtpHost"];
                            // A missing or non-numeric SmtpPort throws here, so nothing is sent
                            // and the task keeps its error.
                            client.Port = int.Parse(ConfigurationManager.AppSettings["SmtpPort"], CultureInfo.InvariantCulture);
                            // "SmtpEnableSsl" false for a server without TLS; TLS when it is not set
                            client.EnableSsl = ConfigurationManager.AppSettings["SmtpEnableSsl"] != "false";
                            
                            client.Send(mailMessage);

                            this.LogInfo("SendEmailToUser: Send email '{0}' to '{1}'".Invariant(templateId.ToString(), mailMessage.To));
                        }
                    }

                    if (ConfigurationManager.AppSettings["ActivateEmailArchive"] == "true")
                    {
                        var archivePath = ConfigurationManager.AppSettings["EmailArchivePath"];
                        // CreateDirectory also creates any missing parent folders of the archive
                        // path.
                        if (!Directory.Exists(archivePath))
                        {
                            Directory.CreateDirectory(archivePath);
                        }

                        // File name is user, template and UTC time to milliseconds, e.g.
                        // 42_PasswordResetCode_2020-01-31_13-05-07-123.eml.
                        var fileName = Path.Combine(archivePath, "{0}_{1}_{2}.eml".Invariant(currentUserId, templateId.ToString(), DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture)));

                        mailMessage.SaveMailMessage(fileName);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged, but only the inner-exception message is stored on
                // the task.
                this.LogError(ex);
                // Any failure raises the retry count and leaves the task unsent.
                this.SetErrorInfo(taskId, ex.GetInnerExceptionMessage());
            }

            return false;
        }

        /// <summary>
        /// Builds an HTML message from the .msg template for the given template and language,
        /// running both the subject and the HTML body through FillPlaceholders. Throws when the
        /// file is missing.
        /// </summary>
        private MailMessage CreateEmail(BE.Enum.EmailTemplate templateId, string language, Dictionary<string, string> fillValues)
        {
            var templateFolder = ConfigurationManager.AppSettings["EmailTemplatePath"];
            // Template files are named <template>_<language>.msg, e.g. PasswordResetCode_GER.msg.
            var templateFileName = templateId.ToString() + "_" + language;
            templateFileName = Path.Combine(templateFolder, templateFileName + ".msg");

            if (!File.Exists(templateFileName))
            {
                this.LogError("CreateEmail: Email template doesn't exists! File: '{0}'".Invariant(templateFileName));
                throw new Exception("Email template doesn't exists! File: '{0}'".Invariant(templateFileName));
            }

            // The body is set only through the HTML alternate view added below, not through Body.
            var returnValue = new MailMessage() { IsBodyHtml = true };
            using (var msg = new Storage.Message(templateFileName, FileAccess.Read))
            {
                returnValue.Subject = EmailService.FillPlaceholders(msg.Subject, fillValues);
                
                var bodyText = EmailService.FillPlaceholders(msg.BodyHtml, fillValues);
                var alternateView = AlternateView.CreateAlternateViewFromString(bodyText, null, "text/html");

                // Template attachments are linked to the HTML view by content id, so inline images
                // referenced with cid: stay visible.
                foreach (Storage.Attachment attachment in msg.Attachments)
                {
                    // The stream wraps the byte array taken from the attachment, so the data stays
                    // usable after the .msg file is closed.
                    var resource = new LinkedResource(new MemoryStream(attachment.Data));
                    resource.ContentId = attachment.ContentId;

                    alternateView.LinkedResources.Add(resource);
                }

                returnValue.AlternateViews.Add(alternateView);
            }

            return returnValue;
        }

        /// <summary>
        /// A task that no longer exists is ignored, so a send counts as done even if the row was
        /// deleted meanwhile.
        /// </summary>
        private void SetTaskAsSuccessfullySent(Guid id)
        {
            using (var db = new CompetitionSystemContext())
            {
                var task = db.EmailTasks.FirstOrDefault(n => n.Id == id);
                if (task == null)
                {
                    return;
                }

                task.SuccessfullySent = true;
                // Unlike the other timestamps, sent time is stored in local time.
                task.SuccessfullySentOn = DateTime.Now;

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Writes the error text and a UTC timestamp to the task and raises RetryCount by one
        /// unless updateRetryCount is false. A missing task is ignored. For example, a
        /// 1500-character message is stored as its first 998 characters.
        /// </summary>
        private void SetErrorInfo(Guid id, string error, bool updateRetryCount = true)
        {
            using (var db = new CompetitionSystemContext())
            {
                var task = db.EmailTasks.FirstOrDefault(n => n.Id == id);
                if (task == null)
                {
                    return;
                }

                if (updateRetryCount)
                {
                    task.RetryCount++;
                }                
                // Errors longer than 1000 characters are cut to 998.
                task.LastError = error.Length > 1000 ? error.Substring(0, 998) : error;
                // Stored in UTC, unlike SuccessfullySentOn, so compare the two with care.
                task.LastErrorOn = DateTime.Now.ToUniversalTime();

                db.SaveChanges();
            }
        }
        #endregion
    }
}
