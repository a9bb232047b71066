/*
 * Keeps each product's licence record in one process-wide cache and saves the records to an
 * encrypted file under the common application data folder. getInstance returns the single
 * instance. GetLicenceData fills m_lictimes through ReadLic on first use and then returns that
 * same dictionary. WriteLic applies the caller's flags to one product's record and rewrites the
 * whole file. DeleteLic removes a record and then calls WriteLic to save the rest. The file holds
 * XML that EncDec encrypts with a fixed password and that is then stored as hex text.
 */
using System;
using System.Security.Permissions;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace LanveRex
{
    /// <summary>
    /// Eine Singletonklasse, die die Datei EventMessages.dll ansteuert
    /// ! Nicht direkt hier benutzen - Verwendung über RegistrationManager
    /// </summary>
    public sealed class LicenceManager
    {
        #region Fields (2) 

        /// <summary>
        /// RegistrationStatusCheck builds the same folder path from its own copy of this value, so
        /// the two must match.
        /// </summary>
        public const string DIR_NAME = "{55fadd61-2f73-4c53-b9e0-b251388dbc46}";

        /// <summary>
        /// Null means the records have not been loaded yet. Once ReadLic has created the
        /// dictionary, no method reads the file again.
        /// </summary>
        private Dictionary<string, LicenceData> m_lictimes;

        #endregion Fields 

        #region Constructors (1) 

        // A private constructor helps prevent the class from being instantiated elsewhere.
        private LicenceManager()
        { }

        #endregion Constructors 

        #region Methods (14) 

        // Public methods. (14) 

        // Returns the "singleton" instance of type LicenceManager
        /// <summary>
        ///  Gibt die Instanz des Singletons zurück
        /// </summary>
        /// <returns>Instanz des Singletons LicenceManager</returns>
        public static LicenceManager getInstance()
        {
            // This pattern helps to ensure thread safety when the instance is created.
            // It also helps to preserve laziness.
            if (instance == null)
            {
                // The outer null check skips the lock once instance is set, so only the first
                // calls pay for locking.
                lock (m_lock)
                {
                    // Two threads may both have seen null above, so the check is repeated inside
                    // the lock and only the first thread to enter creates the instance.
                    if (instance == null)
                    {
                        
                        instance = new LicenceManager();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        ///  Gibt den Dateipfad der EventMessages.dll zurück
        /// </summary>
        /// <returns></returns>
        private string GetFilepathLicFile()
        {
            string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // The separator and DIR_NAME are appended only when the folder path lacks a trailing
            // backslash; a path that already ends in one is used as it is.
            if (!directoryPath.EndsWith("\\"))
            {
                directoryPath = directoryPath + "\\" + DIR_NAME + "\\";
            }

            string filepath = directoryPath + "EventMessages.dll";
            return filepath;
        }

        /// <summary>
        /// Liest die gespeicherten Datumsdatensätze aus der EventMessage.dll aus
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, LicenceData> GetLicenceData()
        {
            string file = GetFilepathLicFile();
            // The file is read only while nothing is cached. After that the stored dictionary is
            // returned even if the file has changed on disk.
            if (m_lictimes == null)
            {
                ReadLic(file);
            }
            // return all licences
            return m_lictimes;
        }

        /// <summary>
        /// Gibt MicenceDaten aus der Datei zurück
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Dictionary<string, LicenceData> GetLicenceData(string file)
        {
            // The file argument matters only on the first successful load; later calls return the
            // cached records whatever path is passed.
            if (m_lictimes == null)
            {
                ReadLic(file);
            }
            // return all licences
            return m_lictimes;
        }

        /// <summary>
        /// Liest die LicenceData aus der gegebenen Datei
        /// </summary>
        /// <param name="file">Zu lesende Datei</param>
        /// <returns>Die gelesenen LicenceDaten oder null wenn fehlgeschlagen</returns>
        private Dictionary<string, LicenceData> ReadLic(string file)
        {
            // A missing file leaves m_lictimes null, so the next GetLicenceData call tries to read
            // the file again.
            if (File.Exists(file))
            {
                try
                {
                    //initialisieren
                    m_lictimes = new Dictionary<string, LicenceData>();

                    // Datei laden und entschlüsseln
                    string loadtext = null;
                    using (StreamReader reader = File.OpenText(file))
                    {
                        loadtext = reader.ReadToEnd();
                    }
                    // HexStringToString has to yield the Base64 text that EncDec.Decrypt parses,
                    // because WriteLic writes this file with EncDec.Encrypt followed by
                    // StringToHex.
                    string decryptedtext = EncDec.Decrypt(loadtext.HexStringToString(), "LICENCE_PASSWORD_PLACEHOLDER");
                    XmlDocument doc = new XmlDocument();
                    // A wrong password or a damaged file makes Decrypt or LoadXml throw. By that
                    // point m_lictimes is already a new empty dictionary, so it stays cached
                    // empty.
                    doc.LoadXml(decryptedtext);

                    // XML auslesen
                    XmlNode root = doc.SelectSingleNode("Licences");
                    // Each child element of Licences is one record, and its element name becomes
                    // the key. If the root is missing, root is null and the load ends in the outer
                    // catch.
                    foreach (XmlNode child in root.ChildNodes)
                    {
                        LicenceData data = new LicenceData();
                        // ProduktName is read outside the inner try. A child without it ends the
                        // whole load in the outer catch, and only the records added before it stay
                        // cached.
                        data.ProduktName = child.Attributes["ProduktName"].InnerText;
                        // A record with a missing or unparsable attribute, or with a duplicate
                        // element name, is skipped without affecting the others.
                        try
                        {
                            data.ProduktVersion = child.Attributes["ProduktVersion"].InnerText;                            
                            // Parsing uses the current culture, matching DateTime.ToString() in
                            // WriteLic.
                            data.Time = DateTime.Parse(child.Attributes["Time"].InnerText);
                            data.LastTime = DateTime.Parse(child.Attributes["LastTime"].InnerText);
                            data.Sperre = Boolean.Parse(child.Attributes["Sperre"].InnerText);
                            data.TimeManipulationCounter = Int32.Parse(child.Attributes["TimeManipulationCounter"].InnerText);
                            m_lictimes.Add(child.Name, data);
                        }
                        catch (Exception)
                        { }
                    }
                    return m_lictimes;
                }
                catch (Exception)
                {
                    // GetLicenceData ignores this return value and returns m_lictimes, so its
                    // callers get the partly filled dictionary rather than null.
                    return null;
                }
            }
            // Datei nicht vorhanden
            return null;
        }

        /// <summary>
        /// Speichert die LicenceDaten in die Datei
        /// </summary>
        /// <param name="productname">Name des Produkts</param>
        /// <param name="productversion">Version des Produkts</param>
        /// <param name="setSperre">Flag für zu setzende Sperre</param>
        /// <param name="setTimeManipulation">Flag für zu registrierende Zeitmaniplulation</param>
        /// <returns>void</returns>
        public void WriteLic(string productname, string productversion, bool setSperre, bool setTimeManipulation)
        {
            //Kontrolle
            if (string.IsNullOrEmpty(productname))
            {
                return;
            }

            // überprüfen, ob Zielordner vorhanden ist
            string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if (!directoryPath.EndsWith("\\"))
            {
                directoryPath = directoryPath + "\\" + DIR_NAME + "\\";
            }

            // This method never creates the folder or the file; if either is missing, nothing is
            // saved.
            if (!Directory.Exists(directoryPath))
            {
                // Wenn Ordner nicht existiert kann nichts geschrieben werden
                return;
            }
            else
            {
                // überprüfen, ob Licenzdatei vorhanden
                string filepath = directoryPath + "EventMessages.dll";
                if (!File.Exists(filepath))
                {
                    return;
                }

                // Loads the cache only on first use. After that, the in-memory records, including
                // changes from earlier calls, are what gets written.
                GetLicenceData(filepath);

                // Aktualisierung der LicenceData
                #region Licence-Update
                string produktschrott = productname.GetNameWithoutSpaces() + productversion;

                // A key that is not in the file changes no record, but the file is still rewritten
                // below.
                if (m_lictimes.ContainsKey(produktschrott))
                {
                    // LastTime only moves forward. A stored value later than now is kept, and
                    // IsNeedToRegister compares it with the clock.
                    if (m_lictimes[produktschrott].LastTime < DateTime.Now)
                    {
                        m_lictimes[produktschrott].LastTime = DateTime.Now;
                    }
                    // Sperre is sticky: once it is true it stays true, and setSperre can only set
                    // it, never clear it.
                    if ((m_lictimes[produktschrott].Sperre) || (setSperre))
                    {
                        m_lictimes[produktschrott].Sperre = true;
                    }
                    else
                    {
                        m_lictimes[produktschrott].Sperre = false;
                    }
                    if (setTimeManipulation)
                    {
                        // Each flagged call adds one. For example, a counter of 2 becomes 3, the
                        // value at which IsNeedToRegister returns TrialOver.
                        m_lictimes[produktschrott].TimeManipulationCounter++;
                    }
                }
                #endregion

                // Daten in Datei schreiben
                #region Datei-Schreibvorgang
                string tempfile = Path.GetTempFileName();

                //XML Datei-Schreibvorgang
                using (XmlWriter xWriter = XmlWriter.Create(tempfile))
                {
                    if (xWriter != null)
                    {
                        xWriter.WriteStartDocument();
                        xWriter.WriteStartElement("Licences");
                        foreach (KeyValuePair<string, LicenceData> pair in m_lictimes)
                        {
                            xWriter.WriteStartElement(pair.Key);
                            xWriter.WriteAttributeString("ProduktName", pair.Value.ProduktName);
                            xWriter.WriteAttributeString("ProduktVersion", pair.Value.ProduktVersion);
                            xWriter.WriteAttributeString("Time", pair.Value.Time.ToString());
                            xWriter.WriteAttributeString("LastTime", pair.Value.LastTime.ToString());
                            xWriter.WriteAttributeString("Sperre", pair.Value.Sperre.ToString());
                            xWriter.WriteAttributeString("TimeManipulationCounter", pair.Value.TimeManipulationCounter.ToString());
                            xWriter.WriteEndElement();
                        }
                        xWriter.WriteEndElement();
                        xWriter.WriteEndDocument();
                    }
                }

                // Verschlüsselung
                if (File.Exists(tempfile))
                {
                    string rawtext = null;
                    using (StreamReader reader = File.OpenText(tempfile))
                    {
                        rawtext = reader.ReadToEnd();
                    }

                    // The plain XML copy is deleted right after it is read, and the same path is
                    // then reused for the encrypted text.
                    File.Delete(tempfile);

                    if (!string.IsNullOrEmpty(rawtext))
                    {

                        // Uses the same fixed password as ReadLic; StringToHex turns the Base64
                        // ciphertext into hex text.
                        string encrypted = EncDec.Encrypt(rawtext, "LICENCE_PASSWORD_PLACEHOLDER").StringToHex();
                        using (StreamWriter writer = File.CreateText(tempfile))
                        {
                            writer.Write(encrypted);
                        }

                        // The licence file is overwritten only after the encrypted text is
                        // complete in the temp file.
                        File.Copy(tempfile, filepath, true);
                        File.Delete(tempfile);
                    }
                    
                }
                #endregion
            }
        }

        /// <summary>
        /// Löscht den Lizenzeintrag des Produkts und speichert die Lizenzdatei
        /// </summary>
        /// <param name="productname"></param>
        /// <param name="productversion"></param>
        /// <param name="file"></param>
        /// <returns>Erfolg</returns>
        public bool DeleteLic(string productname, string productversion, string file)
        {
            try
            {
                if (m_lictimes == null)
                {
                    GetLicenceData(file);
                }

                if (m_lictimes != null)
                {
                    string produktschrott = productname.GetNameWithoutSpaces() + productversion;
                    // With the key already removed, WriteLic's update step finds nothing to change
                    // and only saves the remaining records.
                    if (m_lictimes.ContainsKey(produktschrott))
                    {
                        m_lictimes.Remove(produktschrott);
                    }
                }
                // WriteLic's early exits also lead to true here; only an exception gives false.
                this.WriteLic(productname, productversion, false, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Methods 

        #region Fields (1) 

        // Must be static
        private static volatile LicenceManager instance = null;
        /// <summary>
        /// Lock for getInstance. Because instance is volatile, a thread that skips the lock sees a
        /// fully constructed object.
        /// </summary>
        private static object m_lock = new Object();

        #endregion Fields 
    }
}
