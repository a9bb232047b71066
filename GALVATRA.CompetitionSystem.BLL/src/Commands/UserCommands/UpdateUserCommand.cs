/*
 * Handles UpdateUser. It takes the UserModel parameter, saves it through UserService.Update,
 * reloads the stored user by Id and replies with it converted to a JSON-serialised UserModel.
 */
using System;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using GALVATRA.CompetitionSystem.BLL.Extension;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class UpdateUserCommand : BaseCommand
    {

        public UpdateUserCommand() : base(new QueueCommand("UpdateUser"))
        {

        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("User"))
            {
                throw new ArgumentNullException(StringExtension.Invariant("Missing parameter '{0}'", "User"));
            }
            // The value must already be a UserModel object; any other type makes the cast throw.
            var user = (UserModel)Parameters["User"];

            var dbUser = this.UserService.Update(user);

            // The reply reflects the record as reloaded. Convert(User) dereferences its Country
            // and Role, so GetById must load them.
            dbUser = this.UserService.GetById(dbUser.Id);

            var userModel = Convert(dbUser);

            return new QueueMessageObject
            {
                Json = userModel.ToJson(),
                Type = userModel.GetType().FullName
            };
        }

    }
}
