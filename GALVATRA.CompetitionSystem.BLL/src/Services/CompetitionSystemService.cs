/*
 * Keeps a competition client's session state and queues shots on disk before they are sent over
 * RPC. AddShot turns a received shot into a ShotFileModel tied to the current user and
 * competition, and SaveShotForUpload writes it as a JSON file in a ShotUpload folder under the
 * user's documents. GetNextShotFileForUpload returns the oldest pending file, and UploadShot sends
 * a ShotFileModel to the shooter queue. ArchiveShotFile moves a file into an Archive subfolder,
 * which CleanUpOldShotFiles prunes. Stop closes the connections of the infrastructure objects that
 * Start creates, logs out when IsLoggedIn is set, and clears the user and competition, after which
 * AddShot drops shots.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using GALVATRA.CompetitionSystem.BLL.Util;
using GALVATRA.ShotAnalyzer.BE;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    public class CompetitionSystemService : BaseService
    {
        QueueInfrastructure infrastructure;
        QueueInfrastructureAsync infrastructureAsync;

        public void Start()
        {
            this.infrastructure = new QueueInfrastructure();
            this.infrastructureAsync = new QueueInfrastructureAsync();
        }

        /// <summary>
        /// Closes the async connection first. If logged in, it sends a Logout RPC for CurrentUser
        /// over the user queue, waiting up to 10000 ms, and then closes the sync connection. Any
        /// exception is swallowed, so the user and competition are cleared even when closing or
        /// logout fails.
        /// </summary>
        public void Stop()
        {

            try
            {
                if (this.infrastructureAsync != null && this.infrastructureAsync.Connection != null)
                {
                    this.infrastructureAsync.Connection.Close();
                }

                if (this.infrastructure != null && this.infrastructure.Connection != null)
                {
                    if (this.IsLoggedIn)
                    {
                        var message = MessageHelper.Create("Logout");
                        MessageHelper.AddParameter(message, "UserId", this.CurrentUser.Id);

                        RpcClient client = new RpcClient("galvatra_competitionsystem_user");
                        client.Call(message, 10000);

                    }

                    this.infrastructure.Connection.Close();
                }

            }
            catch (Exception) { }

            this.CurrentUser = null;
            this.Competition = null;
        }

        public bool IsLoggedIn { get; set; }

        public UserModel CurrentUser { get; set; }

        public CompetitionModel Competition { get; set; }

        public ObservableCollection<CountryModel> Countries { get; set; }


        /// <summary>
        /// Returns without saving when no user or competition is set, so shots that arrive before
        /// they are assigned, or after Stop, are not kept.
        /// </summary>
        public void AddShot(AnlagenShot shot, List<ElementTrace> elridexValues)
        {
            if (this.CurrentUser == null || this.Competition == null)
            {
                return;
            }

            // The receive time is stored in UTC; the other fields are copied unchanged.
            var shotModel = new ShotModel
            {
                IsMatch = shot.Match,
                Number = shot.Nr,
                PositionX = shot.X,
                PositionY = shot.Y,
                Timestamp = shot.ReseiveTime.ToUniversalTime(),
                Result = shot.Result
            };

            // Trace data is optional; without it ElridexData stays unset.
            if (elridexValues != null)
            {
                shotModel.ElridexData = new ElridexDataModel()
                {
                    Points = elridexValues.Select(n =>
                    {
                        return ElementTraceLightModel.Convert(n);

                    }).ToList()
                };
            }

            // The shot is only written to disk here; sending it is a separate step through
            // UploadShot.
            this.SaveShotForUpload(new ShotFileModel
            {
                Shot = shotModel,
                UserId = this.CurrentUser.Id,
                CompetitionId = this.Competition.Id
            });
        }

        /// <summary>
        /// Creates the folder if needed and writes one JSON file per shot. It returns true whenever
        /// it finishes, because any IO failure throws instead of returning false.
        /// </summary>
        public bool SaveShotForUpload(ShotFileModel shot)
        {
            string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer", "OCS", "ShotUpload");
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }

            var json = JsonConvert.SerializeObject(shot);

            // Tick counts of the same digit length sort the same as text and as numbers, so file
            // names order by save time, which GetNextShotFileForUpload relies on.
            var filename = DateTime.Now.Ticks.ToString() + ".json";

            File.WriteAllText(Path.Combine(Folder, filename), json);

            return true;
        }

        /// <summary>
        /// Moves the file into the Archive subfolder under the same name. Any archived file with
        /// that name is deleted first, because File.Move throws when the target exists. Errors are
        /// swallowed, so a failed move leaves the file where it was.
        /// </summary>
        public void ArchiveShotFile(string file)
        {
            try
            {
                string archiveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer", "OCS", "ShotUpload", "Archive");
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }
                var name = Path.GetFileName(file);
                var archiveFilename = Path.Combine(archiveFolder, name);

                if (File.Exists(archiveFilename))
                {
                    File.Delete(archiveFilename);
                }

                File.Move(file, archiveFilename);
            }
            catch { }
        }

        /// <summary>
        /// Deletes archived files created more than 30 days before now: a file 30.1 days old is
        /// deleted, while one 29.9 days old stays. A failure on one file is swallowed, so the loop
        /// goes on with the rest.
        /// </summary>
        public void CleanUpOldShotFiles()
        {
            try
            {
                string archiveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer", "OCS", "ShotUpload", "Archive");
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }

                var files = Directory.GetFiles(archiveFolder);
                if (files != null && files.Length > 0)
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            var creationDate = File.GetCreationTime(file);
                            if (DateTime.Now.Subtract(creationDate).TotalDays > 30)
                            {
                                File.Delete(file);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the full path of the first .json file in text order, which is the earliest saved
        /// given the tick-based names, or null when none are pending. Archived files are not found,
        /// because GetFiles without a SearchOption searches only the top folder.
        /// </summary>
        public string GetNextShotFileForUpload()
        {
            string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer", "OCS", "ShotUpload");
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }

            return Directory.GetFiles(Folder, "*.json").OrderBy(n => n).FirstOrDefault();
        }

        /// <summary>
        /// Sends an AddShot RPC carrying the user, competition and shot to the shooter queue and
        /// returns the reply, waiting up to 10000 ms.
        /// </summary>
        public QueueMessage UploadShot(ShotFileModel shot)
        {
            var message = MessageHelper.Create("AddShot");
            MessageHelper.AddParameter(message, "UserId", shot.UserId);
            MessageHelper.AddParameter(message, "CompetitionId", shot.CompetitionId);
            MessageHelper.AddParameter(message, "Shot", shot.Shot);

            RpcClient client = new RpcClient("galvatra_competitionsystem_shooter");
            var respond = client.Call(message, 10000);


            return respond;
        }
    }
}
