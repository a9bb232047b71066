using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace LanveRex
{
    /// <summary>
    /// Statische Klasse, die die Anbindung an die Registrierung kapselt
    /// </summary>
    internal class RegistrationStatusCheck
    {
        #region Private Fields (2) 

        private const string DIR_NAME = "{55fadd61-2f73-4c53-b9e0-b251388dbc46}";
        private static EnumStatus _registrationStatus = EnumStatus.Unknown;

        #endregion Private Fields 

        #region Public Properties (1) 

        /// <summary>
        /// Gibt den aktuell eingestellten Registrierungsstatus zurück
        /// </summary>
        /// <value>Registrierungsstatus</value>
        public EnumStatus RegistrationStatus
        {
            get
            {
                return _registrationStatus;
            }
        }

        #endregion Public Properties 

        #region Methods (5) 

        // Public Methods (5) 

        /// <summary>
        /// Prüft ob der Registrierungseintrag korrekt in der Lizenzdatei steht durch Überprüfung
        /// wichtiger Systemschlüssel
        /// </summary>
        /// <returns>Kritischer Registrierungsfehler oder CorrectInstalled</returns>
        public static EnumStatus IsCorrectInstalled(string productname, string productversion)
        {
            string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if (!directoryPath.EndsWith("\\"))
            {
                directoryPath = directoryPath + "\\" + DIR_NAME + "\\";
            }

            if (!Directory.Exists(directoryPath))
            {
                return EnumStatus.FolderNotExist;
            }
            
            string licencefile = directoryPath + "EventMessages.dll";
            if (!File.Exists(licencefile))
            {
                return EnumStatus.EventMessageNotExist;
            }

            Dictionary<string, LicenceData> licences = LicenceManager.getInstance().GetLicenceData(licencefile);
            if (licences == null)
            {
                return EnumStatus.EventMessageNotExist;
            }

            if (!licences.ContainsKey(productname.GetNameWithoutSpaces() + productversion))
            {
                return EnumStatus.ProduktKeyNotExist;
            }

            return EnumStatus.CorrectInstalled;            
        }


        /// <summary>
        /// Überprüft ob das Produkt frei geschalten wurde
        /// </summary>
        /// <returns>Registrierungsstatus in bezug auf die Freischaltung</returns>
        public static EnumStatus IsUnlocked(string productname, string productversion)
        {
            //Ueberpruefen ob PathName zurueckgegeben werden kann
            string appdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            //Ueberpruefen ob letztes Zeichen ein / ist wenn nicht / anhaengen
            if (!appdata.EndsWith("\\"))
            {
                appdata = appdata + "\\" + "CalneLin" + "\\";
            }
            // Herstellerordner vorhanden? Wird spaeter noch gebraucht, also angelegt
            if (!Directory.Exists(appdata))
            {
                try
                {
                    Directory.CreateDirectory(appdata);
                }
                catch
                {
                    return EnumStatus.Trial;
                }
            }

            //Zusammenstelung der moeglichen Versionsstrings fuer Start der Suche
            string onlyMajor = productversion.Split('.')[0];
            string[] filedirs = Directory.GetDirectories(appdata, productname + onlyMajor + "*", SearchOption.AllDirectories);

            //wenn kein Regordner dann auf jeden Fall trial - fertig
            if (filedirs.Length == 0)
            {
                return EnumStatus.Trial;
            }
            //Regordner vorhanden - jetzt auf Regdatei pruefen
            int rightFilecounter = 0;
            List<string> usedFiles = new List<string>();
            foreach (string dir in filedirs)
            {
                if (File.Exists(dir + "\\GALVATRA_Registrierung.xml"))
                {
                    usedFiles.Add(dir + "\\GALVATRA_Registrierung.xml");
                    rightFilecounter++;
                }
            }

            if (usedFiles.Count == 0)
            {
                return EnumStatus.Trial;
            }
            else
            {
                //Regdatei vorhanden - jetzt die gespeicherten Schluessel pruefen
                EnumStatus _unlockstatus = EnumStatus.Trial;
                foreach (string _file in usedFiles)
                {
                    try
                    {
                        XmlDocument _regdatei = new XmlDocument();
                        _regdatei.Load(_file);
                        string _serial = _regdatei.DocumentElement.SelectSingleNode("PSerial").InnerText;
                        string _activation = _regdatei.DocumentElement.SelectSingleNode("ASerial").InnerText;
                        string _unlock = _regdatei.DocumentElement.SelectSingleNode("FSerial").InnerText;
                        bool checkunlock = CheckActivateCode(_serial, _activation, _unlock);
                        if (checkunlock)
                        {
                            _unlockstatus = EnumStatus.Unlock;
                        }
                    }
                    catch
                    {
                        _unlockstatus = EnumStatus.RegistrationFileDefect;
                    }
                    if (_unlockstatus == EnumStatus.Unlock)
                    {
                        break;
                    }
                }
                return _unlockstatus;
            }            
        }

        /// <summary>
        /// Überprüft ob die Registrierung überhaupt ausgeführt muss
        /// </summary>
        /// <returns>
        /// 1. Error, wenn keine Lizenzdaten vorhanden sind
        /// 2. TrialOver, wenn gesperrt, Testzeitraum abgelaufen oder Zeit zu oft manipuliert
        /// 3. In anderen Fällen wird Trial zurückgeliefert</returns>
        public static EnumStatus IsNeedToRegister(string productname, string productversion)
        {
            LicenceData data = GetLicenceData(productname, productversion);

            if (data == null)
            {
                return EnumStatus.Error;
            }

            // Zuerst sperren, wenn man sich manipuliert
            if ((data.Sperre) || (RegistrationStatusCheck.TrialDaysLeft(productname, productversion) < 0) || (data.TimeManipulationCounter >= 3))
            {
                //sperren, weil man immer den Status auf TrialOver belassen soll
                LicenceManager.getInstance().WriteLic(productname, productversion, true, false);                
                return EnumStatus.TrialOver;
            }

            //Testtage manipuliert?
            if ((data.Time > DateTime.Now) || (data.LastTime > DateTime.Now))
            {                
                LicenceManager.getInstance().WriteLic(productname, productversion, false, true);                
            }

            return EnumStatus.Trial;
        }

        /// <summary>
        /// Gibt die Anzahl der noch verbleibenden Testtage das das Programm nutzen kann zurück
        /// </summary>
        /// <returns>Anzahl der restlichen Testage</returns>
        public static int TrialDaysLeft(string productname, string productversion)
        {
            LicenceData data = GetLicenceData(productname, productversion);
            int dif = (int)Math.Round((data.Time.AddDays(30)).Subtract(DateTime.Now).TotalDays);
            return dif;
        }

        /// <summary>
        /// Prüft ob die drei Eingabewerte der vollständige Schlüssel des Produktes sind
        /// </summary>
        /// <param name="serial">Serial des Produktes</param>
        /// <param name="activationnr">Die Aktivierungsnummer welche durch die Eingabe des Kunden generiert wurde</param>
        /// <param name="unlock">Die Freischaltungsnummer welche von dem Support zur Verfügung gestellt wird</param>
        /// <returns>Wahrheitswert</returns>
        public static bool NumbersCorrectToUnlock(string serial, string activationnr, string unlock)
        {
            if (string.IsNullOrEmpty(serial) || string.IsNullOrEmpty(activationnr) || string.IsNullOrEmpty(unlock))
            {
                return false;
            }
            else
            {
                return CheckActivateCode(serial, activationnr, unlock);
            }
        }

    #endregion Methods 

        // Private Methods (2) 
        /// <summary>
        /// Intern verwendete Methode der Registrierungsklasse um die Prüfung der Responsnummer durchzuführen.
        /// </summary>
        /// <param name="serialnr">Serial in die die Activationsnummer in das Produkt eingetippt wird</param>
        /// <param name="activationnr">vom Kunden übergebenen Activierungscode zwecks Prüfung erhaltene productid</param>
        /// <param name="unlocktnr">Freischaltnummer</param>
        /// <returns>Gibt TRUE zurück, wenn die Schlüssel zusammenpassen, sonst FALSE</returns>
        private static bool CheckActivateCode(string serialnr, string activationnr, string unlocktnr)
        {
            if (!string.IsNullOrEmpty(serialnr) && !string.IsNullOrEmpty(activationnr) && !string.IsNullOrEmpty(unlocktnr))
            {
                if (serialnr.CheckIsSerial() && activationnr.CheckIsSerial() && unlocktnr.CheckIsSerial())
                {
                    if (Registrierung.IsUnlockNumberValid(serialnr, activationnr, unlocktnr))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Zum Auslesen der LicenceData
        /// </summary>
        /// <returns></returns>
        private static LicenceData GetLicenceData(string productname, string productversion)
        {
            try
            {
                string productIdString = productname.GetNameWithoutSpaces() + productversion;
                string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                if (!directoryPath.EndsWith("\\"))
                {
                    directoryPath = directoryPath + "\\" + DIR_NAME + "\\";
                }

                string filepath = directoryPath + "EventMessages.dll";

                Dictionary<string, LicenceData> licences = LicenceManager.getInstance().GetLicenceData(filepath);
                
                LicenceData check_data = licences[productIdString];
                
                return check_data;
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
