/*
 * Builds competition entities (setups, start numbers, competitions, persons, lanes, shots, aiming
 * points) and sends shots and aiming points to a configured competition server over TCP as ASCII
 * frames. Each frame is a type marker, the entity as JSON, LINE_END and MESSAGE_END, e.g.
 * "#S#{...}|#|<EOF>". Start runs a worker thread that calls Connect every 10 ms. Connect opens a
 * socket only while isConnected is false, and Send clears that flag when a write throws, so a
 * failed send leads to a reconnect on the next pass. Stop sets a flag the loop checks, after which
 * the worker disconnects.
 */
using GALVATRA.BE;
using GALVATRA.Core;
using ShotAnalyzer.Utilities;
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ShotAnalyzer.BLL {
	public class UploadPointProvider {
		/// <summary>
		/// Frame markers written by the send methods below; changing any value changes the text the
		/// server receives.
		/// </summary>
		public const string MESSAGE_END = "<EOF>";
		public const string LINE_END = "|#|";
		public const string LINE_LANE = "#L#";
		public const string LINE_SHOT = "#S#";
		public const string LINE_PERSON = "#PS#";
		public const string LINE_STARTNUMBER = "#SN#";
		public const string LINE_COMPETITION = "#C#";
		public const string LINE_COMPETITIONSETUP = "#CS#";
		public const string LINE_AIMINGPOINT = "#P#";

		/// <summary>
		/// Raised on the worker thread, with null event args, each time Connect opens a new socket,
		/// reconnects included.
		/// </summary>
		public event Anlagen.Events.UploadServerConnected Connected;

		#region create

        /// <summary>
        /// Builds the setup in memory only; nothing is sent. Created uses local time.
        /// </summary>
        public CompetitionSetup CreateCompetitionSetup(Competition competition, Lane lane, Person person, Discipline discipline, StartNumber startNumber)
        {
            return new CompetitionSetup()
			{
					ID = Guid.NewGuid(),
					Lane = lane,
					Person = person,
					Discipline = discipline,
					Competition = competition,
					StartNumber = startNumber,
					Created = DateTime.Now
			};
		}

        public StartNumber CreateStartNumber(Person person, int number)
        {
            return new StartNumber()
			{
					ID = Guid.NewGuid(),
					Number = number,
					PersonID = person.ID
			};
		}

        public Competition CreateCompetition(string name)
        {
            // Country is fixed to "GER" here and in CreatePerson.
            return new Competition()
			{
					ID = Guid.NewGuid(),
					Name = name,
					Country = "GER"
			};
		}

        public Person CreatePerson(string name, bool gender)
        {
            return new Person()
			{
					ID = Guid.NewGuid(),
					Name = name,
					Country = "GER",
					Gender = gender
			};
		}

        public Discipline CreateDiscipline()
        {
            return new Discipline()

			{
					ID = Guid.NewGuid(),
					Name = "AirRifle 10m",
			};
		}

        public Lane CreateLane(string laneNumber)
        {
						return new Lane()
						{
								ID = Guid.NewGuid(),
								Number = laneNumber,
						};
				}

        /// <summary>
        /// Takes number, value, position, time and match flag from the system-reported shot when
        /// the trace carries one, otherwise from the trace itself, then sends the shot. Unlike the
        /// other send methods it does not check GALVATRACompetitionSet first.
        /// </summary>
        public Shot CreateShot(BE.ElementTrace point, CompetitionSetup setup)
        {
            var shot = new Shot();
            shot.ID = Guid.NewGuid();
            shot.CompetitionSetup = setup;

            if (point.AnlagenShot != null)
            {
                shot.Number = point.AnlagenShot.Nr;
                shot.Value = point.AnlagenShot.Result;

                shot.X = point.AnlagenShot.X;
                shot.Y = point.AnlagenShot.Y;

                shot.Received = point.AnlagenShot.Time;

                shot.IsMatch = point.AnlagenShot.Match;
            }
            else
            {
                shot.Number = 6666;
                shot.Value = point.Result;

                shot.X = point.X;
                shot.Y = point.Y;

                shot.Received = point.Time;

                shot.IsMatch = point.IsMatch;
            }

            var jSonMessage = JsonSerialization.ToJson(shot);
            var msg = Encoding.ASCII.GetBytes(UploadPointProvider.LINE_SHOT + jSonMessage + UploadPointProvider.LINE_END + UploadPointProvider.MESSAGE_END);
            Send(msg);
            return shot;
        }

        /// <summary>
        /// Returns null when no competition is configured; otherwise sends a placeholder shot at
        /// 0,0 with value 0 and the current time. UpdateShot can resend the same object later with
        /// position and value filled in and IsUpdate set.
        /// </summary>
        public Shot CreateShot(CompetitionSetup setup)
        {
						if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GALVATRACompetitionSet)
						{
								return null;
						}

						var shot = new Shot();
						shot.ID = Guid.NewGuid();
						shot.CompetitionSetup = setup;

						shot.Received = DateTime.Now;

						shot.IsMatch = false;

						shot.X = 0;
						shot.Y = 0;
						shot.Value = 0;
						shot.IsUpdate = false;

						// Find Match
						if (ProviderFactory.Instance.ShotSourceProvider.Shots != null)
						{
								// IsMatch comes from the most recent entry of the shot source: its
								// trace whose Result is not -1 supplies the flag, and if there is
								// none IsMatch stays false.
								var lastShot = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault();

								var shotNumber = lastShot.Key;
								var result = lastShot.Value;

								if (result != null)
								{
										var et = result.SingleOrDefault(n => n.Result != -1);
										if (et != null)
										{
												shot.IsMatch = et.IsMatch;
										}
								}
						}

						var jSonMessage = JsonSerialization.ToJson(shot);
						var msg = Encoding.ASCII.GetBytes(UploadPointProvider.LINE_SHOT + jSonMessage + UploadPointProvider.LINE_END + UploadPointProvider.MESSAGE_END);
						Send(msg);

						return shot;
				}

        /// <summary>
        /// Mutates and returns the passed shot, so the caller's object and the result are the same
        /// instance, resent with IsUpdate true. Without a system shot, Value is computed by
        /// Calc.getSchusswert from X/Y using the current target type and caliber.
        /// </summary>
        public Shot UpdateShot(Shot shot, BE.ElementTrace et)
        {
						if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GALVATRACompetitionSet)
						{
								return null;
						}

						shot.IsUpdate = true;

						if (et.AnlagenShot != null)
						{
								shot.Received = et.AnlagenShot.Time;
								shot.X = et.AnlagenShot.X;
								shot.Y = et.AnlagenShot.Y;
								shot.Value = et.AnlagenShot.Result;
						}
						else
						{
								shot.Received = et.Time;
								shot.X = et.X;
								shot.Y = et.Y;
								shot.Value = Calc.getSchusswert(new PointF((float)et.X, (float)et.Y), ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
						}

						// Errors from serialization are swallowed here as well; the shot is
						// returned either way.
						try
						{
								var jSonMessage = JsonSerialization.ToJson(shot);
								var msg = Encoding.ASCII.GetBytes(UploadPointProvider.LINE_SHOT + jSonMessage + UploadPointProvider.LINE_END + UploadPointProvider.MESSAGE_END);
								Send(msg);
						}
						catch { }

						return shot;
				}

        /// <summary>
        /// Returns null when no competition is set, and an empty AimingPoint that is never sent
        /// when the shot or its setup is missing.
        /// </summary>
        public AimingPoint CreateAimingPoint(Shot shot, BE.ElementTrace point, BE.ElementTrace shotEt = null)
        {
						if (!ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GALVATRACompetitionSet)
						{
								return null;
						}

						var res = new AimingPoint();

						if (shot == null || shot.CompetitionSetup == null)
						{
								return res;
						}
						
						res.ID = Guid.NewGuid();

						res.ShotID = shot.ID;
						res.CompetitionSetupId = shot.CompetitionSetup.ID;

						res.IsShot = !(point.Result == -1);

						// Shifts the point by the offset between the system-reported shot position
						// and the traced shot position. Example: AnlagenShot.X 5.0, shotEt.X 3.0,
						// point.X 10.0 gives res.X 12.0.
						if (shotEt != null && shotEt.AnlagenShot != null)
						{
								res.X = shotEt.AnlagenShot.X - shotEt.X + point.X;
								res.Y = shotEt.AnlagenShot.Y - shotEt.Y + point.Y;
						}
						else
						{
								res.X = point.X;
								res.Y = point.Y;
						}

						res.Received = point.Time;

						var jSonMessage = JsonSerialization.ToJson(res);
						var msg = Encoding.ASCII.GetBytes(UploadPointProvider.LINE_AIMINGPOINT + jSonMessage + UploadPointProvider.LINE_END + UploadPointProvider.MESSAGE_END);
						Send(msg);

						return res;
				}

        /// <summary>
        /// A failed write only clears isConnected; the message is dropped and the worker loop
        /// reconnects on its next pass. Before Start, sender is null and the exception takes the
        /// same path.
        /// </summary>
        void Send(byte[] msg)
        {
            try
            {
                sender.Send(msg);
            }
            catch (Exception)
            {
                isConnected = false;
            }
        }

        #endregion
        #region Connection
        /// <summary>
        /// Each call starts a new worker thread; isConnected false makes its first Connect open a
        /// socket.
        /// </summary>
        public void Start()
        {
            isConnected = false;
            stopWorker = false;

            var thread = new Thread(DoWork);
            thread.Start(this);
        }

        /// <summary>
        /// Returns at once; the worker sees the flag after its current Connect and sleep, then
        /// disconnects.
        /// </summary>
        public void Stop()
        {
            stopWorker = true;
        }

        private void DoWork(object param)
        {
            UploadPointProvider provider = param as UploadPointProvider;

            while (!provider.stopWorker)
            {
                provider.Connect();
                Thread.Sleep(10);
            }

            provider.Disconnect();
        }

        /// <summary>
        /// Returns true when already connected. The state of an open socket is learned only through
        /// Send failures. Any previous socket is closed before a new one is created; host and port
        /// come from configuration.
        /// </summary>
        bool Connect()
        {
            try
            {
                if (!isConnected)
                {
                    Dns.Resolve(Dns.GetHostName());
                    if (sender != null)
                    {
                        try { sender.Close(); } catch { }
                    }
                    sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    int port = 11000;
                    int.TryParse(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GALVATRACompetitionPort, out port);
                    sender.Connect(ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GALVATRACompetitionServer, port);
                    
                    isConnected = true;
                    if (Connected != null)
                    {
                        Connected(this, null);
                    }
                }
            }
            catch (Exception)
            {
                isConnected = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Errors are ignored. The socket reference is kept, and Connect closes it again before
        /// replacing it.
        /// </summary>
        void Disconnect()
        {
            if (sender != null)
            {
                isConnected = false;
                try
                {
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();
                }
                catch { }
            }
        }

        #region privat fields
        /// <summary>
        /// Written from callers' threads and read by the worker loop.
        /// </summary>
        private bool stopWorker = false;
        private bool isConnected = false;
        #endregion
        private Socket sender = null;
        #endregion
	}
}
