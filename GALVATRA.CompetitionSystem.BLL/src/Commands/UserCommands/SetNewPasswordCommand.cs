/*
 * Sets a new password for the active user matching the Email parameter. The caller either supplies
 * the code stored by ResetPasswordCommand, which must match and must not be past its UTC expiry,
 * or sends the UserChangedPasswordCode constant while the user is marked online. On success the
 * password is stored as given and the code and expiry are cleared.
 */
using System;
using System.Linq;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.ShotAnalyzer.Core.Extensions;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class SetNewPasswordCommand : BaseCommand
    {
        /// <summary>
        /// Sent as the Code parameter in place of a mailed code; it skips the checks below only
        /// while the user's IsOnline flag is set.
        /// </summary>
        public const string UserChangedPasswordCode = "UserWasLoggedInAndChangedThePasswordByYourSelf";
        private const int PasswordCodeExpirationIntervalInMinutes = 60;

        public SetNewPasswordCommand() : base(new QueueCommand("SetNewPassword"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("Email")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Email"));
            if (!Parameters.ContainsKey("Password")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Password"));
            if (!Parameters.ContainsKey("Code")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Code"));

            var email = (string)Parameters["Email"];
            var code = (string)Parameters["Code"];
            var password = (string)Parameters["Password"];

            using (var context = new CompetitionSystemContext())
            {
                context.Configuration.LazyLoadingEnabled = false;
                var user = context.Users.Where(n => n.IsActive && n.EmailHash == email).FirstOrDefault();
                if (user == null) throw new Exception("Couldn't find the user with email '{0}'.".Invariant(email));

                // The constant code stands for a user who is logged in; anyone else needs the mailed code.
                if (code != UserChangedPasswordCode || !user.IsOnline)
                {
                    // When the constant comes from an offline user, it is compared with the stored
                    // code like any other value.
                    if (user.PasswordCode != code) throw new Exception("The code you entered is incorrect.");

                    // A null expiry is always rejected; a code set to expire at 15:10 UTC is
                    // accepted at 15:10 exactly and rejected one tick later.
                    if (user.PasswordCodeExpirationTime == null || user.PasswordCodeExpirationTime.Value.Ticks < DateTime.Now.ToUniversalTime().Ticks)
                        throw new Exception("The code is no longer valid.");
                }

                user.Password = password;
                // With both fields cleared, a used code fails the match on any later attempt.
                user.PasswordCode = null;
                user.PasswordCodeExpirationTime = null;
                context.SaveChanges();
            }


            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
