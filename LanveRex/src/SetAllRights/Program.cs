using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using LanveRex;

namespace SetAllRights
{
    /// <summary>
    /// Programm zum Anlegen der Lizenz-Dateien für das Windows-Programm:
    /// - %allUserAppData%\Dot4You\...\Setting.xml
    /// - %allUserAppData%\{55fadd61-2f73-4c53-b9e0-b251388dbc46}\EventMessages.dll
    /// Rechte werden jedem Benutzer zugewiesen.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Verzeichnisname für die Test-Lizenz-Datei EventMessages.dll
        /// wird genutzt im Verzeichnis für allUserAppData
        /// </summary>
        static string DirName = "{55fadd61-2f73-4c53-b9e0-b251388dbc46}";
        /// <summary>
        /// Produktname
        /// </summary>
        static string produktname = string.Empty;
        /// <summary>
        /// Produktversion (z.B. GALVATRA_1.00)
        /// </summary>
        static string produktversion = string.Empty;
        /// <summary>
        /// Maximale Testtage
        /// </summary>
        static string maxTrialDays = "30";
        /// <summary>
        /// Entfernt die Lizenddatei
        /// </summary>
        private static bool removeLic = false;

        /// <summary>
        /// Kompatabilitätssdatei
        /// </summary>
        private static Dictionary<string, LicenceData> times = new Dictionary<string, LicenceData>();

        private static String CheckName(String name)
        {
            return name.Replace(" ", "_");
        }

        private static string StringToHex(string Hexstring)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder();
            for (var i = 0; i < Hexstring.Length; i++)
                hex.Append(Convert.ToInt32(Hexstring[i]).ToString("X"));
            return hex.ToString();
        }

        private static string HexStringToString(string hexString)
        {
            var sb = new System.Text.StringBuilder();

            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {
                sb.Append(Convert.ToString(Convert.ToChar(int.Parse
                    (hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber))));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Liest die aktuellen Datein vom Lizenzfile ein
        /// </summary>
        /// <param name="file"></param>
        private static void ReadLic(string file)
        {
            if (File.Exists(file))
            {
                string ze = string.Empty;
                using (StreamReader sr = File.OpenText(file))
                {
                    ze = sr.ReadToEnd();
                    sr.Close();
                }
                var ze1 = EncDec.Decrypt(HexStringToString(ze), "LICENCE_PASSWORD_PLACEHOLDER");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ze1);

                foreach (XmlNode chnode in doc.SelectSingleNode("Licences").ChildNodes)
                {
                    LicenceData ld = new LicenceData();
                    ld.ProduktName = chnode.Attributes["ProduktName"].InnerText;
                    ld.ProduktVersion = chnode.Attributes["ProduktVersion"].InnerText;
                    ld.Time = DateTime.Parse(chnode.Attributes["Time"].InnerText);
                    ld.LastTime = DateTime.Parse(chnode.Attributes["LastTime"].InnerText);
                    ld.Sperre = Boolean.Parse(chnode.Attributes["Sperre"].InnerText);
                    ld.TimeManipulationCounter = int.Parse(chnode.Attributes["TimeManipulationCounter"].InnerText);
                    var sMaxTrialDays = chnode.Attributes["MaxTrialDays"] != null ? chnode.Attributes["MaxTrialDays"].InnerText : "30";
                    // default: max. 30 days
                    ld.MaxTrialDays = 30;
                    int iTrialDays = 0;

                    if (Int32.TryParse(sMaxTrialDays, out iTrialDays))
                    {
                        ld.MaxTrialDays = iTrialDays;
                    }
                    times.Add(chnode.Name, ld);
                }
            }
        }
        
        private static void WriteLic(string file)
        {
            if (!times.ContainsKey(CheckName(produktname) + produktversion))
            {
                var ld = new LicenceData();
                ld.ProduktName = produktname;
                ld.ProduktVersion = produktversion;
                ld.Sperre = false;
                ld.LastTime = ld.Time = DateTime.Now;
                ld.TimeManipulationCounter = 0;
                
                times.Add(CheckName(ld.ProduktName) + produktversion, ld);
            }


            var temp = Path.GetTempFileName();      // Werde temporär den Zeitstempel in die Temp-Datei schreiben
            using (XmlWriter w = XmlWriter.Create(temp))
            {
                if (w != null)
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("Licences");
                    foreach (var kvp in times)
                    {
                        w.WriteStartElement(kvp.Key);
                        w.WriteAttributeString("ProduktName", kvp.Value.ProduktName);
                        w.WriteAttributeString("ProduktVersion", kvp.Value.ProduktVersion);
                        w.WriteAttributeString("Time", kvp.Value.Time.ToString());
                        w.WriteAttributeString("LastTime", kvp.Value.LastTime.ToString());
                        w.WriteAttributeString("Sperre", kvp.Value.Sperre.ToString());
                        w.WriteAttributeString("TimeManipulationCounter", kvp.Value.TimeManipulationCounter.ToString());
                        if (kvp.Value.MaxTrialDays > 0)
                        {
                            w.WriteAttributeString("MaxTrialDays", kvp.Value.MaxTrialDays.ToString());
                        }
                        else
                        {
                            w.WriteAttributeString("MaxTrialDays", maxTrialDays);
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndDocument();
                    w.Close();

                }
            }

            if (File.Exists(temp))
            {
                string text = string.Empty;
                using (StreamReader sr = File.OpenText(temp))
                {
                    text = sr.ReadToEnd();
                    sr.Close();
                }
                File.Delete(temp);
                if (!string.IsNullOrEmpty(text))
                {
                    var r = StringToHex(EncDec.Encrypt(text, "LICENCE_PASSWORD_PLACEHOLDER"));
                    using (StreamWriter sw = File.CreateText(temp))
                    {
                        sw.Write(r);
                        sw.Close();
                    }

                    File.Copy(temp, file, true);
                    File.Delete(temp);
                }
            }
        }

        /// <summary>
        /// Bestimmt aus den Query Strings die einzelnen File-Namen
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        static int Main(string[] props)
        {

            if (Permissions.GetWindowsVersion() < WindowsVersion.Windows2000)
            {
                Console.WriteLine("Falsche Windows Version!");
                return -33;
            }

            string[] args = Environment.GetCommandLineArgs();
            if (args.Length <= 1)
            {
                Console.WriteLine("Mögliche Paramter:\n");

                Console.WriteLine("p = Produktname -> z.B.: /p:\"GALVATRA Elridex\"");
                Console.WriteLine("? = Hilfe -> z.B.: /?");
                return -40;
            }

            foreach (string curDir in args)
            {
                if (curDir.IndexOf("/p:") != -1)
                {
                    produktname = curDir;
                    produktname = produktname.Replace("/p:", "");
                    produktname = produktname.Replace("\"", "").Trim();
                }
                if (curDir.IndexOf("/v:") != -1)
                {
                    produktversion = curDir;
                    produktversion = produktversion.Replace("/v:", "");
                    produktversion = produktversion.Replace("\"", "").Trim();
                }
                if (curDir.IndexOf("/d:") != -1)
                {
                    maxTrialDays = curDir;
                    maxTrialDays = maxTrialDays.Replace("/d:", "");
                    maxTrialDays = maxTrialDays.Replace("\"", "").Trim();
                }
                if (curDir.IndexOf("/r") != -1)
                {
                    removeLic = true;
                }
                if (curDir.IndexOf("?") != -1 || curDir.IndexOf("/?") != -1) 
                {
                    Console.WriteLine("Mögliche Paramter:");

                    Console.WriteLine("p = Produktname Beispiel: /p:\"GALVATRA Elridex\"");
                    Console.WriteLine("? = Hilfe -> z.B.: /?");
                    return -1;
                }
            }

            var curUser = ((NTAccount)new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount))).ToString();


            String dirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!dirName.EndsWith(@"\")) dirName = dirName + @"\" + DirName + @"\";
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName).Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }
            Console.WriteLine("Licence-Directory: " + dirName);
            var file = dirName + "EventMessages.dll";

            if (removeLic)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }

            Console.WriteLine("Lese Daten vom vorhanden File ein!");
            ReadLic(file);

            Console.WriteLine("Lege File an.");
            WriteLic(file);
            
            if (File.Exists(file))
            {
                Console.WriteLine("File wurde angelegt!");
                AddFileSecurity(file, curUser, FileSystemRights.FullControl, AccessControlType.Allow);
                Console.WriteLine("Rechte wurden gesetzt!");
            }
            else
            {
                Console.WriteLine("File konnte nicht angelegt werden!");
            }

            // Settings
            dirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            dirName = Path.Combine(dirName, produktname);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            AddDirectorySecurity(dirName, curUser, FileSystemRights.FullControl, AccessControlType.Allow);

            dirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            dirName = Path.Combine(dirName, @"CalneLin\" + produktname + produktversion);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            AddDirectorySecurity(dirName, curUser, FileSystemRights.FullControl, AccessControlType.Allow);


            Console.WriteLine("Ende (Press any Key!)");
            return 0;
        }

        public static void AddFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            fSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(fileName, fSecurity);
        }

        public static void RemoveFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            fSecurity.RemoveAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(fileName, fSecurity);
        }

        public static void AddDirectorySecurity(string DirName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            DirectoryInfo dInfo = new DirectoryInfo(DirName);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, ControlType));
            dInfo.SetAccessControl(dSecurity);
        }

        public static void RemoveDirectorySecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            DirectoryInfo dInfo = new DirectoryInfo(FileName);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.RemoveAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
            dInfo.SetAccessControl(dSecurity);
        }

        public static void RemoveInheritablePermissons(string FileName)
        {
            DirectoryInfo dInfo = new DirectoryInfo(FileName);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.SetAccessRuleProtection(true, false);
            dInfo.SetAccessControl(dSecurity);
        }
    }
}
