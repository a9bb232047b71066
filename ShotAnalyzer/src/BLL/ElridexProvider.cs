/*
 * Connects the application to a running scattpro process through an Elridex object bound to a
 * window handle, and records which of those processes' windows are in use. InitElridex must run
 * before Register. ElridexUsings must also be set, normally by LoadElridexUsing, because Register
 * and CleanOldEntries use it without checking. Register first prunes entries whose window has
 * gone, then starts or picks a scattpro process, registers, and adds the window to the list. The
 * list is written as XML to ElridexUsing.cfg under common application data after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShotAnalyzer.BE;
using ShotAnalyzer.Anlagen;
using ShotAnalyzer.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

namespace ShotAnalyzer.BLL
{
    public class ElridexProvider : IDisposable
    {
        /// <summary>
        /// Replaced by InitElridex and released by UnRegister and Dispose; ElridexMsg, Register and
        /// UnRegister check it for null, while GetPoint does not.
        /// </summary>
        private Elridex mElridex;
        
        public ElridexMsg ElridexMsg
        {
            get
            {
                if (mElridex == null)
                    return null;

                return mElridex.ElridexMsg;
            }
            set
            {
                if (mElridex != null)
                    mElridex.ElridexMsg = value;
            }
        }
        public ElridexUsing ElridexUsings { get; set; }

        public List<ElementTrace> ActualPointList { get; set; }

        public void InitElridex(IntPtr handle)
        {
            // Disposing the previous instance first keeps only one Elridex bound at a time.
            if (mElridex != null)
            {
                mElridex.Dispose();
                mElridex = null;
            }

            mElridex = new Elridex(handle);
        }

        public bool Register()
        {
            if (mElridex != null)
            {
                // Pruning first removes entries for closed windows, so the process count and
                // handle checks below see only live scattpro windows.
                CleanOldEntries();

                bool bFound = false;

                // The executable is looked for under Program Files (x86) first, then Program
                // Files; if it is in neither, no process is started and registration is only
                // polled.
                var actualDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                actualDir = System.IO.Path.Combine(actualDir, "Elridex\\scattpro.exe");
                
                if (File.Exists(actualDir))
                {
                    bFound = true;
                }
                else
                {
                    actualDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    actualDir = System.IO.Path.Combine(actualDir, "Elridex\\scattpro.exe");
                    
                    if (File.Exists(actualDir))
                    {
                        bFound = true;
                    }
                }

                if (bFound)
                {
                    Process p = null;

                    List<Process> procList = GetRunningScatts();

                    if (procList.Count == 0)
                    {
                        try
                        {
                            p = Process.Start(actualDir);
                        }
                        catch
                        {
                            // If starting fails, a single direct registration attempt decides the
                            // result, with no polling and no change to the using list.
                            return mElridex.Register_Elridex() != IntPtr.Zero;
                        }
                        return RegisterElridex(p);
                    }
                    else if (procList.Count == 1)
                    {
                        // With exactly one running process, no process object is passed, so a new
                        // entry gets the default title.
                        return RegisterElridex(null);
                    }
                    else
                    {
                        // With several scattpro processes the user picks one; on OK, the matching
                        // entry's UsingCount goes up or the item is added, and registration
                        // targets that item.
                        SelectElridex sel = new SelectElridex();
                        var func = sel.ShowDialog();

                        if (func.HasValue && func.Value == true)
                        {
                            ElridexUsingItem item = sel.SelectedItem;
                            ElridexUsingItem toOverwrite = ElridexUsings.UsingList.SingleOrDefault(n => n.MainWindowHandle == item.MainWindowHandle);

                            if (toOverwrite != null)
                            {
                                toOverwrite.UsingCount++;
                            }
                            else
                            {
                                ElridexUsings.UsingList.Add(item);
                            }
                            SaveElridexUsing();

                            return mElridex.Register_Elridex(item);
                        }
                        else
                        {
                            return RegisterElridex(null);
                        }
                    }
                }
                else
                {
                    return RegisterElridex(null);
                }
            }

            return false;
        }

        /// <summary>
        /// Polls up to 30 times, sleeping one second after each miss, so a failed search blocks the
        /// calling thread for about 30 seconds. A window already in the list returns true without a
        /// new entry. Otherwise an entry is added with the next number (3 when two entries exist)
        /// and with the process's window title or the default title.
        /// </summary>
        private bool RegisterElridex(Process actualElridex)
        {   
            bool isK = false;

            for (int i = 0; i < 30; i++)
            {
                IntPtr hwnd =  mElridex.Register_Elridex();

                if (hwnd != IntPtr.Zero)
                {
                    isK = true;

                    if(ElridexUsings.UsingList.Any(n => n.MainWindowHandle == (int) hwnd ))
                    {
                        return true;
                    }

                    ElridexUsingItem item = new ElridexUsingItem()
                    {
                        Number = ElridexUsings.UsingList.Count + 1,
                        MainWindowHandle = (int)hwnd,
                        Title = actualElridex != null ? actualElridex.MainWindowTitle : "ELRIDEX Professional",
                        UsingCount = 1
                    };

                    ElridexUsings.UsingList.Add(item);
                    SaveElridexUsing();
                    break;

                }
                Thread.Sleep(1000);
            }

            return isK;            
        }

        public bool UnRegister()
        {
            if (mElridex != null)
            {
                mElridex.Dispose();
                mElridex = null;
            }
            // Returns false on every path.
            return false;
        }

        /// <summary>
        /// Needs InitElridex to have run with no UnRegister since, because mElridex is used without
        /// a null check.
        /// </summary>
        public double[] GetPoint(IntPtr lParam)
        {
            return mElridex.GetPoint(lParam);
        }

        // save elridex using list
        public bool SaveElridexUsing()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if (!dir.EndsWith("\\"))
                dir += "\\";

            if (!Directory.Exists(dir))
                return false;

            dir += "ShotAnalyzer\\";

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            dir += "ElridexUsing.cfg";

            // The serializer is built from the runtime type, StreamWriter overwrites any existing
            // file, and errors propagate to the caller.
            XmlSerializer ser = new XmlSerializer(ElridexUsings.GetType());

            using (StreamWriter sw = new StreamWriter(dir))
            {
                ser.Serialize(sw, ElridexUsings);
            }

            return true;
        }

        // load elridex using list
        public bool LoadElridexUsing()
        {
            try
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                if (!dir.EndsWith("\\"))
                    dir += "\\";

                if (!Directory.Exists(dir))
                    return false;

                dir += "ShotAnalyzer\\";

                if (!Directory.Exists(dir))
                    return false;

                dir += "ElridexUsing.cfg";

                if (!File.Exists(dir))
                    return false;

                // A read or parse failure throws before the assignment, so the catch returns false
                // and ElridexUsings is unchanged.
                using (StreamReader sr = new StreamReader(dir))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(ElridexUsing));

                    ElridexUsings = (ElridexUsing)ser.Deserialize(sr);                    
                }

                // A file without a using list is replaced by a fresh ElridexUsing.
                if (ElridexUsings.UsingList == null)
                {
                    ElridexUsings = new ElridexUsing();
                }
                return true;
            }
            catch
            {

            }

            return false;
        }

        public void CleanOldEntries()
        {
            // A null list becomes empty and the method returns without saving, since there is
            // nothing to prune.
            if (ElridexUsings.UsingList == null)
            {
                ElridexUsings.UsingList = new List<ElridexUsingItem>();
                return;
            }

            List<Process> procs = GetRunningScatts();

            // Walks backward so that removing an entry doesn't shift the ones still to be checked;
            // for example, entries with handles 100 and 200 and a single running window 200 leave
            // only the 200 entry.
            for(int i= ElridexUsings.UsingList.Count-1;i>=0;i--)
            {
                if (procs.All(n => n.MainWindowHandle != (IntPtr) ElridexUsings.UsingList[i].MainWindowHandle))
                {
                    ElridexUsings.UsingList.Remove(ElridexUsings.UsingList[i]);
                }
            }

            SaveElridexUsing();
        }

        public List<Process> GetRunningShotAnalyzer()
        {
            List<Process> procs = Process.GetProcesses().ToList();
            List<Process> runningShotAnalyzer = new List<Process>();

            foreach (var item in procs)
            {
                // IndexOf is case-sensitive and matches anywhere in the name, so any process whose
                // name contains ShotAnalyzer is counted.
                if (item.ProcessName.IndexOf("ShotAnalyzer") != -1)
                {
                    runningShotAnalyzer.Add(item);
                }
            }

            return runningShotAnalyzer;
        }

        public List<Process> GetRunningScatts()
        {
            List<Process> procs = Process.GetProcesses().ToList();
            List<Process> runningScatts = new List<Process>();

            foreach (var item in procs)
            {
                // Same substring test as GetRunningShotAnalyzer, here for "scattpro".
                if (item.ProcessName.IndexOf("scattpro") != -1)
                {
                    runningScatts.Add(item);
                }
            }

            return runningScatts;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false nothing happens; otherwise only mElridex is released.
            if (disposing)
            {
                if (mElridex != null)
                    mElridex.Dispose();
            }
        }
        #endregion
    }
}
