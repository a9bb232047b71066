/*
 * Starts a password reset. It finds the active user whose EmailHash equals the Email parameter,
 * stores a new eight-character code that expires 60 minutes later, and adds an EmailTask whose
 * Comment holds that code. Both changes go to the database in one SaveChanges call. The code is
 * built by GenerateCode, which draws each character through NextIndex from RandomNumberGenerator.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Security.Cryptography;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using RabbitMQ.Client.Impl;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class ResetPasswordCommand : BaseCommand
    {
        private const int PasswordCodeExpirationIntervalInMinutes = 60;
        /// <summary>
        /// Created once per command instance and reused by NextIndex for every character.
        /// </summary>
        private readonly RandomNumberGenerator random;

        public ResetPasswordCommand() : base(new QueueCommand("ResetPassword"))
        {
            random = RandomNumberGenerator.Create();
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("Email")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Email"));

            var email = (string)Parameters["Email"];

            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;
                // The parameter is matched exactly against EmailHash and only among active users;
                // an unknown or inactive address throws before anything changes.
                var user = context.Users.Include("Country").Include("Role").Where(n => n.IsActive && n.EmailHash == email).FirstOrDefault();
                if (user == null) throw new Exception("Couldn't find the user with email '{0}'.".Invariant(email));

                user.PasswordCode = GenerateCode();
                // The expiry is stored in UTC; a request at 14:10 UTC gives a code that
                // SetNewPasswordCommand accepts until 15:10 UTC.
                user.PasswordCodeExpirationTime = DateTime.Now.ToUniversalTime().AddMinutes(PasswordCodeExpirationIntervalInMinutes);

                // The task references the user by ObjectId and carries the code in Comment; it is
                // added to the same context so it is saved together with the new code.
                var emailTask = new EmailTask()
                {
                    Id = Guid.NewGuid(),
                    ObjectId = user.Id,
                    TemplateId = 0,
                    Created = DateTime.Now.ToUniversalTime(),
                    CreatedBy = user.Id.ToString(),
                    RetryCount = 0,
                    Comment = user.PasswordCode
                    
                };

                context.EmailTasks.Add(emailTask);
                context.SaveChanges();
            }

            return CreateSuccessBooleanMessageObject(true);
        }

        public string GenerateCode()
        {
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Repeat only fixes the count at eight; each element is replaced by a character taken
            // at a random index among the 36 symbols.
            var code = Enumerable.Repeat(chars, 8).Select(x => chars[NextIndex(chars.Length)]);
            return string.Join("", code);
        }

        private int NextIndex(int max)
        {
            var buffer = new byte[4];
            random.GetBytes(buffer);
            // Four random bytes form an unsigned 32-bit value reduced modulo max; with max 36, a
            // value of 100 gives index 28, which is the character '2'.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
        }
    }
}
