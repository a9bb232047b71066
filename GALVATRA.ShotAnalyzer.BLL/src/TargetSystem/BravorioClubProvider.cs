/*
 * Reads shot hits and lane numbers from a club database over ODBC, building the connection string
 * from the loaded configuration. IsDbAvailable probes a connection and shows failures in a message
 * box. GetLastShotFromLane fetches a lane's newest hit and returns it only when its Id differs
 * from the shot it returned last, so repeated polling yields each shot once. Init clears that
 * remembered shot.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public class BravorioClubProvider
    {
        #region Ctor

        public BravorioClubProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
        {
            LoggerProvider = loggerProvider;
            ConfigurationProvider = configurationProvider;
        }

        #endregion

        #region Properties

        private LoggerProvider LoggerProvider { get; set; }
        private ConfigurationProvider ConfigurationProvider { get; set; }

        #endregion



        #region Fields

        /// <summary>
        /// The shot last returned by GetLastShotFromLane, or null before the first one and after
        /// Init. One field serves all lanes, so a call for another lane compares against the
        /// previous lane's shot.
        /// </summary>
        private BravorioClubTreffer lastTreffer;

        #endregion

        #region Methods

        /// <summary>
        /// After this, the next GetLastShotFromLane call returns whatever hit it finds, even one
        /// reported before.
        /// </summary>
        public void Init()
        {
            this.lastTreffer = null;
        }

        /// <summary>
        /// Returns true when a connection opens and closes. Any exception, including a failed
        /// configuration load, is logged, shown as its innermost message, and turns into false.
        /// </summary>
        public bool IsDbAvailable()
        {
            try
            {
                LoggerProvider.Log("Call IsDbAvailable");

                // Loaded lazily here and in each query method, because CreateConnectionString
                // dereferences ActualConfig.
                if (this.ConfigurationProvider.ActualConfig == null)
                    this.ConfigurationProvider.Load();

                using (OdbcConnection connectionManager = new OdbcConnection(CreateConnectionString()))
                {
                    LoggerProvider.Log("Open connection...");
                    connectionManager.Open();
                    LoggerProvider.Log("Open success.");
                    connectionManager.Close();
                    LoggerProvider.Log("Close connection.");
                }
                LoggerProvider.Log("Connection to the database is ready.");
            }
            catch (Exception ex)
            {
                this.LoggerProvider.Log(ex);
                MessageBox.Show(GetInnerException(ex), "Verbindungsfehler");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combines a fixed driver and database with server, user and password from the
        /// configuration; ActualConfig must already be loaded.
        /// </summary>
        private string CreateConnectionString()
        {
            Configuration c = ConfigurationProvider.ActualConfig;
            return "Driver={PostgreSQL Unicode(x64)};" +
                String.Format("Server={0};UID={1};PWD={2};Database=siusclub", c.MySqlServer, c.MySqlUser, c.MySqlPassword);
        }

        /// <summary>
        /// Recurses to the deepest InnerException. For example, an error wrapping B, which wraps C,
        /// yields C's message.
        /// </summary>
        private string GetInnerException(Exception ex)
        {
            if (ex.InnerException != null)
                return GetInnerException(ex.InnerException);
            else
                return ex.Message;
        }

        /// <summary>
        /// Returns null when the lane has no hits, when the newest hit matches the previously
        /// returned one, or when anything fails. Errors are logged and not rethrown, so callers
        /// cannot tell these cases apart.
        /// </summary>
        public BravorioClubTreffer GetLastShotFromLane(string laneNumber)
        {
            try
            {
                // The subquery picks the largest hits_id on the line. Column positions here fix
                // the indexes read below, and hit_timestamp divided by 1000 is converted by the
                // database.
                string sqlQuery = @"select hits_id, decimal_score, x_frame_in_mm, y_frame_in_mm, hit_number, (select to_timestamp(hit_timestamp/1000)) as hit_timestamp, caliber, target, sequence_event, step, series
                                        from hits
                                        WHERE hits_id = (SELECT MAX(hits_id) FROM hits where line = ?)
                                        order by start_timestamp, hit_timestamp desc";
                if (this.ConfigurationProvider.ActualConfig == null)
                    this.ConfigurationProvider.Load();
                using (OdbcConnection connection = new OdbcConnection(CreateConnectionString()))
                using (OdbcCommand command = new OdbcCommand(sqlQuery, connection))
                {
                    // ODBC binds '?' placeholders by position, not name, so this one parameter
                    // fills the line filter; a null lane becomes an empty string.
                    command.Parameters.AddWithValue("line", laneNumber ?? string.Empty);
                    connection.Open();
                    OdbcDataReader recordset = command.ExecuteReader();

                    if (recordset.Read())
                    {
                        // Y is negated on the way in, so a stored 12.5 becomes -12.5. A failing
                        // getter ends in the outer catch, which returns null.
                        BravorioClubTreffer shot = new BravorioClubTreffer
                        {
                            Id = recordset.GetInt64(0),
                            Zehntel = recordset.GetDouble(1),
                            Xrahmeninmm = recordset.GetDouble(2),
                            Yrahmeninmm = recordset.GetDouble(3) * -1d,
                            Schussnummer = recordset.GetInt32(4),
                            Kaliber = recordset.GetDouble(6),
                            Zielscheibe = recordset.GetString(7),
                        };
                        // If the timestamp can't be read as a DateTime, the error and, when
                        // readable, its raw text are logged, and the local current time is used
                        // instead.
                        try
                        {
                            shot.Zeitstempel = recordset.GetDateTime(5);
                        }
                        catch (Exception e)
                        {
                            this.LoggerProvider.Log(e);
                            try
                            {
                                string timestamp = recordset.GetString(5);
                                LoggerProvider.Log("Timestamp as string: " + timestamp);
                            }
                            catch (Exception) { }
                            shot.Zeitstempel = DateTime.Now;
                        }

                        connection.Close();

                        // The first shot after construction or Init is always returned. The same
                        // Id as last time gives null, and a different Id replaces the remembered
                        // shot.
                        if (this.lastTreffer == null)
                        {
                            // We have no last shot - so take this the first and return it
                            this.lastTreffer = shot;
                            LoggerProvider.Log(String.Format(
                                "GetLastShotFromLane - Last shot Nr: {0} Zehntel: {1} X: {2} Y: {3}", shot.Schussnummer,
                                shot.Zehntel, shot.Xrahmeninmm, shot.Yrahmeninmm));
                            return shot;
                        }
                        else if (shot.Id == this.lastTreffer.Id)
                        {
                            // The shot is the last shot we have seen - so dont report it back
                            return null;
                        }
                        else
                        {
                            // We have a new shot - register it and report it up
                            LoggerProvider.Log(String.Format(
                                "GetLastShotFromLane - Last shot Nr: {0} Zehntel: {1} X: {2} Y: {3}", shot.Schussnummer,
                                shot.Zehntel, shot.Xrahmeninmm, shot.Yrahmeninmm));
                            this.lastTreffer = shot;
                            return shot;
                        }
                    }
                    else
                    {
                        LoggerProvider.Log("Couldn't find a shot for this lane.");
                        connection.Close();
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerProvider.Log("GetLastShotFromLane - " + ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike the other methods, connection and query errors here are not caught and reach the
        /// caller.
        /// </summary>
        public List<int> GetAllLanes()
        {
            List<int> lanes = new List<int>();
            string sqlQuery = @"select distinct line
                               from hits
                               order by line";
            if (this.ConfigurationProvider.ActualConfig == null)
                this.ConfigurationProvider.Load();
            using (OdbcConnection con = new OdbcConnection(CreateConnectionString()))
            using (OdbcCommand command = new OdbcCommand(sqlQuery, con))
            {
                con.Open();
                OdbcDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    string l = reader.GetString(0);
                    int n = 0;
                    // Values that don't parse as an int are skipped, and the result is sorted
                    // numerically whatever the database order. For example, '10', '2', 'A' gives
                    // [2, 10].
                    if (int.TryParse(l, out n))
                    {
                        lanes.Add(n);
                    }
                }
                con.Close();
            }
            return lanes.OrderBy(n => n).ToList();
        }

        #endregion
    }
}
