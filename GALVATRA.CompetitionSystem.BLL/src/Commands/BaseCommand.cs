/*
 * Runs one queue message through a command and turns the outcome into a reply. A subclass fixes
 * its command name in the constructor and implements ExecuteExtend. Execute stores the message,
 * fills Parameters from it, calls ExecuteExtend, and wraps the result or any exception in a
 * QueueMessage, timing and logging the run. Message and Parameters are the state shared with
 * subclasses and the log helpers, so they are only valid once Execute has set them. The static
 * Convert overloads map entities onto view models for subclasses to serialise, and
 * SendMessageAsync publishes a serialised QueueMessage to a RabbitMQ topic exchange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Enum;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.CompetitionSystem.BLL.Services;
using Newtonsoft.Json;
using RabbitMQ.Client;
using System.Text;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.CompetitionSystem.BLL.Commands
{
    /// <summary>
    /// Holds per-execution state in Message and Parameters and owns its own service objects.
    /// CommandFactory.GetCommand returns a new instance for each lookup, so that state is not
    /// carried from one message to the next.
    /// </summary>
    public abstract class BaseCommand
    {
        /// <summary>
        /// Its Name is what CommandFactory matches incoming messages against, and it is copied into
        /// every reply built here.
        /// </summary>
        public QueueCommand                     Command         { get; private set; }
        /// <summary>
        /// Set at the very start of Execute. The parameterless LogInfo, LogError and LogWarn read
        /// ClientId and MessageId from it, so calling them before Execute dereferences a null
        /// Message.
        /// </summary>
        internal QueueMessage                  Message          { get; private set; }
        /// <summary>
        /// Starts empty and is replaced in Execute by MessageHelper.GetParameters. Subclasses cast
        /// entries directly, so a value of the wrong runtime type raises InvalidCastException,
        /// which Execute returns as an error reply.
        /// </summary>
        internal Dictionary<string, object>     Parameters      { get; set; }
        internal UserService                    UserService     { get; private set; }
        internal ShooterService                 ShooterService  { get; private set; }
        internal CompetitionService             CompetitionService  { get; private set; }


        /// <summary>
        /// Named after the concrete subclass, because GetType() in the constructor returns the
        /// runtime type.
        /// </summary>
        private readonly ILog log;

        #region Constructor / Destructor

        /// <summary>
        /// Each subclass calls this from its parameterless constructor with a fixed command name.
        /// CommandFactory relies on that constructor to create instances by reflection.
        /// </summary>
        public BaseCommand(QueueCommand command)
        {
            Command = command;
            log = LogManager.GetLogger(GetType().Name);
            Parameters = new Dictionary<string, object>();

            // Every command instance builds its own three services, including ones its
            // ExecuteExtend never uses.
            UserService = new UserService();
            ShooterService = new ShooterService();
            this.CompetitionService = new CompetitionService();

        }

        #endregion

        #region Execute

        /// <summary>
        /// Implemented by each command to check Parameters and do the work. It returns the payload
        /// for the success reply, and any exception it throws is caught in Execute and returned as
        /// an error reply.
        /// </summary>
        internal abstract QueueMessageObject ExecuteExtend();

        /// <summary>
        /// The caller receives either a Success reply carrying ExecuteExtend's payload or an Error
        /// reply carrying the exception. Both echo the request's MessageId. The finally block
        /// prints and logs the elapsed time on both paths.
        /// </summary>
        public QueueMessage Execute(QueueMessage message, string workerName)
        {
            Stopwatch stopwatch = new Stopwatch();
            // Must come before GetParameters and ExecuteExtend, because the log helpers and both
            // reply builders read MessageId and ClientId from Message.
            this.Message = message;
            stopwatch.Start();
            try
            {
                Console.WriteLine(StringExtension.Invariant("Worker: {0} MsgId: {1} Begin command '{2}'", workerName, message.MessageId, message.Command.Name));
                // Overwrites the empty dictionary from the constructor, so entries from an earlier
                // call on the same instance are not kept.
                Parameters = MessageHelper.GetParameters(message);

                QueueMessageObject jsonMessage = ExecuteExtend();

                return CreateSuccessMessage(jsonMessage);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                // Logs the exception's full ToString text, including the stack trace. The
                // exception object itself travels in the reply.
                LogError(ex);
                return CreateExceptionMessage(ex);
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine(StringExtension.Invariant("Worker: {0} MsgId: {1} End command '{2}'. ElapsedMilliseconds: {3}ms",
                    workerName, message.MessageId, message.Command.Name, stopwatch.ElapsedMilliseconds));
                LogInfo(StringExtension.Invariant("ElapsedTime: {0}ms", stopwatch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Error reply with no MessageObject. MessageId is copied from the request so the sender
        /// can match the reply to it.
        /// </summary>
        private QueueMessage CreateExceptionMessage(Exception ex)
        {
            return new QueueMessage
                   {
                       MessageId   = Message.MessageId,
                       Command     = Command,
                       Exception   = ex,
                       MessageType = MessageTypes.Error
                   };
        }

        /// <summary>
        /// Success reply that pairs the request's MessageId with the payload ExecuteExtend
        /// returned.
        /// </summary>
        private QueueMessage CreateSuccessMessage(QueueMessageObject messageObject)
        {
            return new QueueMessage
                   {
                       MessageId     = Message.MessageId,
                       MessageType   = MessageTypes.Success,
                       Command       = Command,
                       MessageObject = messageObject
                   };
        }

        /// <summary>
        /// Boxes the bool so Json becomes the JSON literal true or false, and Type becomes
        /// System.Boolean, the boxed value's full type name, which tells a receiver how to read
        /// Json.
        /// </summary>
        internal QueueMessageObject CreateSuccessBooleanMessageObject(bool success)
        {
            object obj = success;
            return new QueueMessageObject
            {
                Json = JsonConvert.SerializeObject(obj),
                Type = obj.GetType().FullName
            };
        }


        /// <summary>
        /// Opens a new connection for each call and publishes before returning, then disposes the
        /// channel and the connection. If GetNewConnection yields null, it returns without sending
        /// or logging anything.
        /// </summary>
        internal void SendMessageAsync(string exchange, string topic, QueueMessage message)
        {
            using (var connection = QueueInfrastructureAsync.Instance.GetNewConnection())
            {
                if (connection == null) return;

                Stopwatch mstopwatch = new Stopwatch();
                mstopwatch.Start();
                Console.WriteLine(StringExtension.Invariant("Begin: send a notification to topic '{0}'.", topic));

                using (var channel = connection.CreateModel())
                {
                    // Declared on every send. RabbitMQ treats a repeat declaration with the same
                    // type as a no-op, so the first sender creates the exchange and later ones
                    // reuse it.
                    channel.ExchangeDeclare(exchange, ExchangeType.Topic);
                    var json = JsonConvert.SerializeObject(message);
                    // Encoding.Unicode is UTF-16 little-endian, so consumers must decode the body
                    // with that encoding, not UTF-8.
                    var data = Encoding.Unicode.GetBytes(json);
                    channel.BasicPublish(exchange, topic, null, data);
                }
                mstopwatch.Stop();
                // Uses the overload that takes a message, so the log line carries the published
                // message's ClientId and MessageId.
                LogInfo(message, StringExtension.Invariant("Send a notification to topic '{0}'. ElapsedMilliseconds: {1}ms", topic, mstopwatch.ElapsedMilliseconds));
                Console.WriteLine(StringExtension.Invariant("End: send a notification to topic '{0}'. ElapsedMilliseconds: {1}ms", topic, mstopwatch.ElapsedMilliseconds));
            }
            
        }

        /// <summary>
        /// Country and Role are dereferenced without a check, so both must be loaded, while
        /// ProfileImages may be null. Only the first profile image whose ImageType is 0 becomes
        /// UserProfileImage; if none matches, that property keeps its default.
        /// </summary>
        internal static UserModel Convert(User user)
        {
            var userModel = new UserModel
                            {
                                Id                  = user.Id,
                                Email               = user.Email,
                                Nickname            = user.Nickname,
                                Password            = user.Password,
                                NationId            = user.Country.Id,
                                NationIso           = user.Country.Iso3,
                                NationIso2          = user.Country.Iso,
                                NationDisplayName   = user.Country.NiceName,
                                Role                = Convert(user.Role),
                                IsOnline            = user.IsOnline,
                                HasSubscription     = user.HasSubscription,
                                SubscriptionDate    = user.SubscriptionDate,
                                CountOfCredits      = user.CountOfCredits
                            };

            if (user.ProfileImages != null)
            {
                var userProfileImage = user.ProfileImages.FirstOrDefault(n => n.ImageType == 0);
                if (userProfileImage != null)
                {
                    userModel.UserProfileImage = Convert(userProfileImage);
                }
            }

            return userModel;
        }

        internal static ProfileImageModel Convert(ProfileImage image)
        {
            return new ProfileImageModel
            {
                Id = image.Id,
                Content = image.Image,
                ImageType = image.ImageType
            };
        }

        
        /// <summary>
        /// Target comes from parsing Discipline's string form as a DisciplineEnums value. If
        /// Discipline renders as a number such as 2, TryParse accepts it as that numeric value, and
        /// Target is the name of the member with value 2, or "2" when no member has it. If parsing
        /// fails, the default enum value is used. A null CountryId becomes NationId 0, and
        /// CompetitionShooters and CompetitionStatus must be non-null.
        /// </summary>
        internal static CompetitionModel Convert(Competition competition)
        {
            DisciplineEnums disciplineEnum;
            Enum.TryParse(competition.Discipline.ToString(), out disciplineEnum);
            return new CompetitionModel
            {
                Id = competition.Id,
                OwnerId = competition.OwnerUserId,
                CompetitionType = competition.CompetitionTypeId,
                DisciplineId = competition.Discipline,
                Name = competition.Name,
                Created = competition.Created,
                CountOfShots = competition.CountOfShots,
                CurrentCountOfShooters = competition.CompetitionShooters.Count,
                Target = disciplineEnum.ToString(),
                NationId = competition.CountryId == null ? 0 : (int)competition.CountryId,
                NationIso = competition.NationIso,
                NationIso2=competition.NationIso2,
                NationName = competition.NationName,
                Status = competition.CompetitionStatus.Name,
                StatusId = competition.CompetitionStatusId,
                StartDate = competition.StartDate,
                EndDate = competition.EndDate,
                MaxCountOfShooters = competition.MaxCountOfShooters
            };
        }

        /// <summary>
        /// Unlike ConvertWithoutShots, this reads User.IsOnline without a check, so User must be
        /// loaded. Shots are converted only when the collection is present; otherwise model.Shots
        /// keeps its default.
        /// </summary>
        internal static CompetitionShooterModel Convert(CompetitionShooter competitionShooter)
        {
            var model = new CompetitionShooterModel
                        {
                            CompetitionShooterId = competitionShooter.Id,
                            CompetitionId        = competitionShooter.CompetitionId,
                            UserId               = competitionShooter.UserId,
                            Name                 = competitionShooter.Name,
                            NationIso            = competitionShooter.NationIso,
                            NationIso2           = competitionShooter.NationIso2,
                            NationName           = competitionShooter.NationName,
                            IsOnline             = competitionShooter.User.IsOnline,
                            Placement            = competitionShooter.Placement,
                            HasFinished          = competitionShooter.HasFinished
                        };

            if (competitionShooter.Shots != null)
            {
                // The method group Convert resolves to the Convert(Shot) overload from the element
                // type of Shots.
                model.Shots = competitionShooter.Shots.Select(Convert).ToList();
            }

            return model;
        }

        /// <summary>
        /// Same mapping as Convert(CompetitionShooter) but without shots. A missing User gives
        /// IsOnline false instead of throwing.
        /// </summary>
        internal static CompetitionShooterModel ConvertWithoutShots(CompetitionShooter competitionShooter)
        {
            var model = new CompetitionShooterModel
            {
                CompetitionShooterId    = competitionShooter.Id,
                CompetitionId           = competitionShooter.CompetitionId,
                UserId                  = competitionShooter.UserId,
                Name                    = competitionShooter.Name,
                NationIso               = competitionShooter.NationIso,
                NationIso2              = competitionShooter.NationIso2,
                NationName              = competitionShooter.NationName,
                IsOnline                = competitionShooter.User == null ? false : competitionShooter.User.IsOnline,
                Placement               = competitionShooter.Placement,
                HasFinished             = competitionShooter.HasFinished
            };

            return model;
        }

        /// <summary>
        /// The entity's Value is exposed as Result; the other fields are copied as they are.
        /// </summary>
        internal static ShotModel Convert(Shot shot)
        {
            return new ShotModel
                {
                    Id = shot.Id,
                    CompetitionShooterId = shot.CompetitionShooterId,
                    Number = shot.Number,
                    PositionX = shot.PositionX,
                    PositionY = shot.PositionY,
                    Timestamp = shot.Timestamp,
                    Serie = shot.Serie,
                    IsMatch = shot.IsMatch,
                    Result = shot.Value
                };
        }

        internal static CountryModel Convert(Country country)
        {
            return new CountryModel
                {
                    Id = country.Id,
                    Iso = country.Iso,
                    Iso3 = country.Iso3,
                    Name = country.NiceName
                };
        }

        internal static RoleModel Convert(Role role)
        {
            return new RoleModel
                {
                    Id      = role.Id,
                    Name    = role.Name
                };
        }

        /// <summary>
        /// Data is expected to hold a JSON array of trace points. Any exception, including invalid
        /// JSON, null Data or a null argument, produces an empty Points list instead of failing the
        /// command. The JSON literal null deserialises without error, so Points can still come back
        /// null.
        /// </summary>
        internal static ElridexDataModel Convert(ElridexData elridexData)
        {
            try
            {
                var list = JsonConvert.DeserializeObject<List<ElementTraceLightModel>>(elridexData.Data);
                var model = new ElridexDataModel
                {
                    Points = list
                };

                return model;
            }
            catch (Exception)
            {
                var model = new ElridexDataModel
                {
                    Points = new List<ElementTraceLightModel>()
                };

                return model;
            }
        }

        #endregion

        #region Log-Functions

        internal void LogInfo(string msg)
        {
            // Sets the log4net logical-thread property Class to the concrete command name so the
            // log layout can show it. The value stays set for later log calls on the same logical
            // thread.
            LogicalThreadContext.Properties["Class"] = GetType().Name;
            // Each line has the form "ClientId | MessageId | text".
            this.log.Info(StringExtension.Invariant("{0} | {1} | {2}", Message.ClientId, Message.MessageId, msg));
        }
        /// <summary>
        /// Takes the message explicitly, so entries can refer to a message other than the one being
        /// executed, as SendMessageAsync does.
        /// </summary>
        internal void LogInfo(QueueMessage message, string msg)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;
            this.log.Info(StringExtension.Invariant("{0} | {1} | {2}", message.ClientId, message.MessageId, msg));
        }

        internal void LogError(string msg)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;
            this.log.Error(StringExtension.Invariant("{0} | {1} | {2}", Message.ClientId, Message.MessageId, msg));
        }

        internal void LogError(Exception ex)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;
            this.log.Error(StringExtension.Invariant("{0} | {1} | {2}", Message.ClientId, Message.MessageId, ex.ToString()));
        }

        /// <summary>
        /// Writes through log.Error, so these entries appear at error level.
        /// </summary>
        internal void LogWarn(string msg)
        {
            LogicalThreadContext.Properties["Class"] = GetType().Name;
            this.log.Error(StringExtension.Invariant("{0} | {1} | {2}", Message.ClientId, Message.MessageId, msg));
        }

        #endregion
    }
}
