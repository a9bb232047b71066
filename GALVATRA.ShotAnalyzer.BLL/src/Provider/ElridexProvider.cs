/*
 * Finds and launches the Elridex program "scattpro.exe" and registers its main window through an
 * ElridexHandler that wraps a native window handle. InitElridex must run first to create that
 * handler; ElridexUsings must be loaded or assigned before Register, which prunes stale entries
 * and then polls for the program's window. Each window handle found is recorded in a list, which
 * is persisted as XML to ShotAnalyzer\ElridexUsing.cfg under the common application-data folder.
 * Any ShotAnalyzer instance can therefore see which windows are already known. GetPoint forwards
 * window-message data to the handler, and UnRegister or Dispose releases it.
 */
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.BE;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class ElridexProvider : BaseProvider, IDisposable
    {
        /// <summary>
        /// Kept for logging here; the same instance is also passed to the base constructor.
        /// </summary>
        private LoggerProvider loggerProvider;
        public ElridexProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider) : base(loggerProvider, configurationProvider)
        {
            this.loggerProvider = loggerProvider;
        }

        /// <summary>
        /// Null until InitElridex runs and again after UnRegister; ElridexMsg, Register and
        /// UnRegister check for null, but GetPoint does not.
        /// </summary>
        private ElridexHandler mElridex;
        /// <summary>
        /// Pass-through to the handler: the getter yields null and the setter discards the value
        /// while no handler exists.
        /// </summary>
        public ElridexMsg ElridexMsg
        {
            get
            {
                if (mElridex == null)
                    return null;
                else
                    return mElridex.ElridexMsg;
            }
            set
            {
                if (mElridex != null)
                    mElridex.ElridexMsg = value;
            }
        }

        /// <summary>
        /// Nothing in this class creates this object except LoadElridexUsing, yet CleanOldEntries,
        /// RegisterElridex and SaveElridexUsing dereference it, so it must be set before Register.
        /// </summary>
        public ElridexUsing ElridexUsings { get; set; }

        public List<ElementTrace> ActualPointList { get; set; }

        /// <summary>
        /// Disposes any earlier handler before creating the new one, so calling this twice leaves
        /// only one live handler.
        /// </summary>
        public void InitElridex(IntPtr handle)
        {
            if (mElridex != null)
            {
                mElridex.Dispose();
                mElridex = null;
            }

            mElridex = new ElridexHandler(handle);
        }

        /// <summary>
        /// Returns true when the executable is found in either Program Files folder and a scattpro
        /// process is already running or launching one did not throw. The x86 folder is checked
        /// first, and the other folder only if the file is missing there.
        /// </summary>
        public bool IsElridexApplicationRunning()
        {
            bool exist = false;

            string elridexApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            elridexApplicationPath = Path.Combine(elridexApplicationPath, @"Elridex\scattpro.exe");
            if (File.Exists(elridexApplicationPath))
            {
                exist = true;
                if (ConfigurationProvider.ActualConfig.Debug)
                    loggerProvider.Log("Found 'scattpro.exe' in 'ProgramFilesX86'.");
            }
            else
            {
                elridexApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                elridexApplicationPath = Path.Combine(elridexApplicationPath, @"Elridex\scattpro.exe");
                if (File.Exists(elridexApplicationPath))
                {
                    exist = true;
                    if (ConfigurationProvider.ActualConfig.Debug)
                        loggerProvider.Log("Found 'scattpro.exe' in 'ProgramFiles'.");
                }
            }

            if (exist)
            {
                // Matching is by substring of the process name, so any process whose name contains
                // "scattpro" counts as running.
                List<Process> elridexProcesses = GetRunningScatts();
                if (elridexProcesses.Count == 0)
                {
                    try
                    {
                        if (ConfigurationProvider.ActualConfig.Debug)
                            loggerProvider.Log("Start 'scattpro.exe'...");
                        // Process.Start does not wait for a window to appear; true here only means
                        // the launch did not throw.
                        Process.Start(elridexApplicationPath);
                        if (ConfigurationProvider.ActualConfig.Debug)
                            loggerProvider.Log("'scattpro.exe' started.");
                    }
                    catch (Exception ex)
                    {
                        loggerProvider.Log(ex);
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs InitElridex to have been called; with no handler this returns false without touching
        /// the saved list.
        /// </summary>
        public bool Register()
        {
            try
            {
                if (mElridex != null)
                {
                    // Drops entries whose windows have closed first, so a handle left from an
                    // earlier session is not mistaken for one in use. ElridexUsings must already be
                    // assigned, or this throws and Register returns false.
                    CleanOldEntries();

                    bool exist = false;

                    string elridexApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    elridexApplicationPath = Path.Combine(elridexApplicationPath, @"Elridex\scattpro.exe");
                    if (File.Exists(elridexApplicationPath))
                    {
                        exist = true;
                        if (ConfigurationProvider.ActualConfig.Debug)
                            loggerProvider.Log("Found 'scattpro.exe' in 'ProgramFilesX86' folder.");
                    }
                    else
                    {
                        elridexApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        elridexApplicationPath = Path.Combine(elridexApplicationPath, @"Elridex\scattpro.exe");
                        if (File.Exists(elridexApplicationPath))
                        {
                            exist = true;
                            if (ConfigurationProvider.ActualConfig.Debug)
                                loggerProvider.Log("Found 'scattpro.exe' in 'ProgramFiles' folder.");
                        }
                    }

                    if (exist)
                    {
                        // Stays null unless this method starts the process itself, so windows of
                        // already-running instances get the default title.
                        Process actualElridex = null;
                        List<Process> scatts = GetRunningScatts();
                        if (scatts.Count == 0)
                        {
                            try
                            {
                                if (ConfigurationProvider.ActualConfig.Debug)
                                    loggerProvider.Log("Starting 'scattpro.exe'...");
                                actualElridex = Process.Start(elridexApplicationPath);
                                if (ConfigurationProvider.ActualConfig.Debug)
                                    loggerProvider.Log("'scattpro.exe' started.");
                            }
                            catch (Exception ex)
                            {
                                loggerProvider.Log(ex);
                                // A failed launch gets one immediate lookup with no retries, and
                                // any window found this way is not added to the saved list.
                                return mElridex.Register_Elridex() != IntPtr.Zero;
                            }

                            return RegisterElridex(actualElridex);
                        }
                        else if (scatts.Count > 1)
                        {
                            // With several instances running, the same path is taken as with one;
                            // which window Register_Elridex returns is decided inside the handler.
                            return RegisterElridex(actualElridex);
                        }
                        else
                            return RegisterElridex(actualElridex);
                    }
                    else
                        return RegisterElridex(null);
                }
            }
            catch (Exception ex)
            {
                loggerProvider.Log(ex);
            }

            // Reached when no handler exists or when anything above threw, for example a null
            // ElridexUsings.
            return false;
        }

        /// <summary>
        /// Tries up to 30 times, sleeping one second after each miss, so a caller can block for
        /// about 30 seconds. It returns true as soon as the handler reports a nonzero window
        /// handle. An unknown handle is appended as a new item and the file is rewritten; with two
        /// items already listed, the new one gets Number 3 and UsingCount 1.
        /// </summary>
        private bool RegisterElridex(Process actualElridex)
        {
            bool registered = false;
            for(int i = 0; i < 30; i++)
            {
                if (this.ConfigurationProvider.ActualConfig.Debug)
                {
                    this.loggerProvider.Log("Start Register Elridex...");
                }
                IntPtr handle = mElridex.Register_Elridex();
                if (handle != IntPtr.Zero)
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.loggerProvider.Log("Elridex window found!");
                    }
                    registered = true;
                    // A handle that is already listed changes nothing: UsingCount is not raised
                    // and the file is not saved again.
                    if (this.ElridexUsings.UsingList.Any((ElridexUsingItem n) => n.MainWindowHandle == (int)handle))
                    {
                        if (this.ConfigurationProvider.ActualConfig.Debug)
                        {
                            this.loggerProvider.Log("Elridex window is in the UsingList!");
                        }
                        registered = true;
                        break;
                    }
                    else
                    {
                        if (this.ConfigurationProvider.ActualConfig.Debug)
                        {
                            this.loggerProvider.Log("Elridex window isn't in the UsingList!");
                        }
                        ElridexUsingItem item = new ElridexUsingItem()
                        {
                            Number = this.ElridexUsings.UsingList.Count + 1,
                            MainWindowHandle = (int)handle,
                            Title = actualElridex?.MainWindowTitle ?? "ELRIDEX Professional",
                            UsingCount = 1
                        };
                        this.ElridexUsings.UsingList.Add(item);
                        this.SaveElridexUsing();
                    }
                    break;
                }
                else
                {
                    if (this.ConfigurationProvider.ActualConfig.Debug)
                    {
                        this.loggerProvider.Log("Elridex window not found!");
                    }
                    // The sleep follows every miss, including the 30th, before the method returns
                    // false.
                    System.Threading.Thread.Sleep(1000);
                }
            }
            return registered;
        }

        /// <summary>
        /// Releases the handler so that ElridexMsg reads null and GetPoint throws until InitElridex
        /// runs again. The return value is false in every case.
        /// </summary>
        public bool UnRegister()
        {
            if (mElridex != null)
            {
                mElridex.Dispose();
                mElridex = null;
            }

            return false;
        }

        /// <summary>
        /// Requires InitElridex first; with no handler this throws.
        /// </summary>
        public double[] GetPoint(IntPtr lParam)
        {
            return mElridex.GetPoint(lParam);
        }
        
        /// <summary>
        /// Returns false only when the common application-data folder is missing; otherwise it
        /// creates the ShotAnalyzer subfolder if needed and overwrites the file. Exceptions are not
        /// caught here, unlike in LoadElridexUsing.
        /// </summary>
        public bool SaveElridexUsing()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Ensures the later string concatenation yields a separator between the folder and the
            // subfolder.
            if (!path.EndsWith(@"\"))
                path += @"\";

            if (!Directory.Exists(path))
                return false;

            path += @"ShotAnalyzer\";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path += "ElridexUsing.cfg";

            // Uses the runtime type of ElridexUsings, so a null value throws here.
            XmlSerializer serializer = new XmlSerializer(this.ElridexUsings.GetType());
            using (StreamWriter streamWriter = new StreamWriter(path))
            {
                serializer.Serialize(streamWriter, this.ElridexUsings);
            }

            return true;
        }
        
        /// <summary>
        /// Any failure, including a malformed file, returns false and leaves ElridexUsings as it was.
        /// </summary>
        public bool LoadElridexUsing()
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!path.EndsWith(@"\"))
                    path += @"\";

                if (!Directory.Exists(path))
                    return false;

                path += @"ShotAnalyzer\";
                // Unlike saving, a missing subfolder is not created here; it simply means there is
                // nothing to load.
                if (!Directory.Exists(path))
                    return false;

                path += "ElridexUsing.cfg";

                if (!File.Exists(path))
                    return false;

                using (StreamReader streamReader = new StreamReader(path))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ElridexUsing));
                    ElridexUsing config = (ElridexUsing)serializer.Deserialize(streamReader);

                    this.ElridexUsings = config;
                }

                // A file that holds no list is replaced by a fresh object, and CleanOldEntries
                // later turns a null list into an empty one.
                if (this.ElridexUsings.UsingList == null)
                    this.ElridexUsings = new ElridexUsing();

                return true;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// A null list becomes an empty list and returns without saving. Otherwise an entry is kept
        /// only when some running scattpro process has that MainWindowHandle. For example, with
        /// saved handles A and B and only B's window open, A is removed, and with no scattpro
        /// running every entry goes. The result is then saved.
        /// </summary>
        public void CleanOldEntries()
        {
            if (this.ElridexUsings.UsingList == null)
            {
                this.ElridexUsings.UsingList = new List<ElridexUsingItem>();
                return;
            }
            List<System.Diagnostics.Process> scatts = GetRunningScatts();
            // Walks backwards so that removing an item does not shift entries that have not been
            // visited yet.
            for (int i = ElridexUsings.UsingList.Count - 1; i >= 0; i--)
            {
                if (scatts.All(n => n.MainWindowHandle != (IntPtr)this.ElridexUsings.UsingList[i].MainWindowHandle))
                {
                    this.ElridexUsings.UsingList.Remove(this.ElridexUsings.UsingList[i]);
                }
            }
            this.SaveElridexUsing();
        }

        /// <summary>
        /// Collects every process whose name contains "ShotAnalyzer" as a case-sensitive substring,
        /// which can include the calling process itself.
        /// </summary>
        public List<Process> GetRunningShotAnalyzer()
        {
            List<Process> processes = Process.GetProcesses().ToList();
            List<Process> shotAnalyzers = new List<Process>();
            foreach (Process process in processes)
            {
                if (process.ProcessName.IndexOf("ShotAnalyzer") != -1)
                {
                    shotAnalyzers.Add(process);
                }
            }
            return shotAnalyzers;
        }
        
        /// <summary>
        /// Applies the same substring test for "scattpro" and, in debug mode, logs each match's
        /// process id. The "none found" message is logged only when both WithElridex and Debug are
        /// set.
        /// </summary>
        public List<Process> GetRunningScatts()
        {
            List<Process> processes = Process.GetProcesses().ToList();
            List<Process> scatts = new List<Process>();
            foreach (Process process in processes)
            {
                if (process.ProcessName.IndexOf("scattpro") != -1)
                {
                    scatts.Add(process);
                    if (ConfigurationProvider.ActualConfig.Debug)
                        loggerProvider.Log("Running 'scattpro.exe' process found! ProcessId: '" + process.Id.ToString() + "'.");
                }
            }

            if (!scatts.Any() && ConfigurationProvider.ActualConfig.WithElridex && ConfigurationProvider.ActualConfig.Debug)
                loggerProvider.Log("Couldn't find any running 'scattpro.exe'.");

            return scatts;
        }

        /// <summary>
        /// Releases the handler through Dispose(true), then tells the garbage collector that no
        /// finalizer needs to run for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the handler only on the explicit path; it does not clear the field.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mElridex != null)
                    mElridex.Dispose();
            }
        }
    }
}
