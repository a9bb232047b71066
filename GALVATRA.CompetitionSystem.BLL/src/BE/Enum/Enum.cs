/*
 * Defines the enumerations shared by the entities and view models: competition status and
 * visibility, email template, history event kinds, image kind, message outcome and user role.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE.Enum
{
    /// <summary>
    /// Numbered from 1, so a default zero value matches no named status.
    /// </summary>
    public enum CompetitionStatusType
    {
        NotStarted=1,
        Running=2,
        /// <summary>
        /// CompetitionModel.AllowUpdate compares StatusId against this value 3 to block updates.
        /// </summary>
        Finished=3
    }

    public enum CompetitionType
    {
        Public=1,
        Private=2
    }

    public enum EmailTemplate
    {
        /// <summary>
        /// Enums here without explicit numbers start at zero.
        /// </summary>
        PasswordResetCode
    }

    public enum HistoryTypes
    {
        Common=1,
        UserLogin=2,
        UserLogout=3,
        CreateCompetiton=4,
        CreateUser=5,
        AddShooterToCompetition=6,
        DeleteCompetition=7,
        DeleteUser=8,
        UpdateCompetition=9,
        UpdateUser=10,
        CompetitionStarted=11,
        CompetitionFinished=12,
        RemoveShooterFromCompetition=13,
        AddFriend=14,
        RemoveFriend=15,
        AddShot=16,
        CompetitionStatusChanged=17
    }

    public enum ImageType
    {
        UserProfile
    }

    public enum MessageTypes
    {
        /// <summary>
        /// Success is zero and so is also the default value of this enum.
        /// </summary>
        Success,
        Error
    }

    public enum RoleType
    {
        /// <summary>
        /// Roles are numbered from 1; zero matches no role.
        /// </summary>
        Reader=1,
        User=2,
        Trainer=3,
        Administrator=4
    }
}
