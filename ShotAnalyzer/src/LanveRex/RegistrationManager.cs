using System;

namespace LanveRex
{
    /// <summary>
    /// Statische Klasse, die den Zugriff auf die Registrierungfunktionalität kapselt
    /// </summary>
    public static class RegistrationManager
    {
        #region Public Fields (1) 

        /// <summary>
        /// Gibt den Pfad zum Attachment der Freischaltemail zurück
        /// </summary>
        /// <value>
        /// The mai anhang.
        /// </value>
        public static string MaiAnhang
        {
            get
            {
                return UserDataManager.MailAnhang;
            }
        }
        #endregion Public Fields 

        #region Methods (15) 

        // Public Methods (14) 

        /// <summary>
        /// Überprüft ob das Produkt freigeschaltet ist oder nicht
        /// </summary>
        /// <returns>Wahrheitswert ob Produkt freigeschaltet ist</returns>
        public static bool IsUnlock(string productname, string productversion)
        {
            EnumStatus statusunlock = RegistrationStatusCheck.IsUnlocked(productname, productversion);
            if (statusunlock == EnumStatus.Unlock)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gibt den Registrierungsstatus des aktuell laufenden Produktes zurück
        /// </summary>
        /// <returns>Registrierungsstatus des Produktes</returns>
        public static EnumStatus StatusRegistration(string productname, string productversion)
        {
            try
            {
                EnumStatus status = RegistrationStatusCheck.IsCorrectInstalled(productname, productversion);
                //kritischer Status wurde erreicht?
                if (status == EnumStatus.CorrectInstalled)
                {
                    status = RegistrationStatusCheck.IsUnlocked(productname, productversion);
                    if (status == EnumStatus.Trial)
                    {
                        status = RegistrationStatusCheck.IsNeedToRegister(productname, productversion);
                    }
                    LicenceManager.getInstance().WriteLic(productname, productversion, false, false);
                }
                return status;
            }
            catch (Exception)
            {
                return EnumStatus.Error;
            }
        }

        /// <summary>
        /// Gibt die Anzahl der noch verbleibenden Testtage das das Programm nutzen kann zurück
        /// </summary>
        /// <returns>Anzahl der restlichen Tage</returns>
        public static int TrialDaysLeft(string productname, string productversion)
        {
            return RegistrationStatusCheck.TrialDaysLeft(productname, productversion);
        }

        /// <summary>
        /// Läd versuchsweise alte Registrierungsdaten
        /// </summary>
        /// <returns>Die gelesenen Registrierungsdaten</returns>
        public static UserData GetOldData(string productname, string productversion)
        {
            return UserDataManager.ReadXML(productname, productversion);
        }

        /// <summary>
        /// Schreibt die Registrierungsdaten der Anwendung in die Datenquelle
        /// </summary>
        /// <param name="productname"></param>
        /// <param name="data"></param>
        public static void WriteUserData(string productname, string productversion, UserData data)
        {
            UserDataManager.SaveUserData(productname, productversion, data);
        }

        /// <summary>Sendet eine Email an den Hersteller mit den Registrierungsdaten des übergebenen UserData-Objekts
        /// zum Freischalten des Produktes
        /// Sollte getUserData vorher aufgerufen worden sein und nachdem die Daten erfolgreich gesendet wurden
        /// kann der Knopf ausgeblendet werden</summary>
        /// <returns>Wahrheitswert ob das Senden erfolgreich war</returns>
        public static bool SendMailDataUnlock(UserData data, string productname, string productversion)
        {
            return UserDataManager.SendMailDataUnlock(data, productname, productversion);
        }

        /// <summary>Sendet eine Email mit Name und Mailadresse an den Hersteller</summary>
        /// <returns>Wahrheitswert ob das Senden erfolgreich war</returns>
        public static bool SendMailDataSerial(string name, string mail, string productname, string productversion)
        {
            return UserDataManager.SendMailDataSerial(name, mail, productname, productversion);
        }

        /// <summary>
        /// Druckt die Registrierungsdaten welche im übergebenen UserData-Objekt abgespeichert sind
        /// </summary>
        public static bool PrintData(UserData data, string productname, string productversion, string logoImagePath)
        {
            return UserDataManager.PrintData(data, productname, productversion, logoImagePath);
        }

        /// <summary>
        /// Erstellt und returned die Aktivierungsnummer als String mit der die Registrierung durchgeführt werden kann
        /// </summary>
        /// <returns>Die ActivationID als String</returns>
        public static string GetActivateNr(string serial, string productname, string productversion)
        {
            //Prüfung ob der UserCode mit dem Generierungsbehaften SystemCode welcher durch den im aufgerufenen,angereiften Programm ermittelten
            //übereinstimmt wird vollzogen. Im positiven Falle wird die ACtivationsnummer zurückgegeben, im Fehlerfalle ein Leerstring
            return Registrierung.GenerateCode(serial, productname, productversion);
        }

        /// <summary>
        /// Prüft ob die drei eingegebenen Schlüssel die richtigen für das Produkt sind
        /// </summary>
        /// <param name="data">Registrierungsdaten mit Serial, Aktivierungsnummer und Freischaltnummer</param>
        /// <returns>Rückgabedaten mit Informationen ob Prüfschlüssel stimmen</returns>
        public static UserData CheckUnlockData(UserData data)
        {
            //Vergleich des per Email übergegebene Schlüssels mit dem selbst errechneten Schlüssel: Im Falle
            //der Übereinstimmung ist das Programm registriert
            bool unlock = RegistrationStatusCheck.NumbersCorrectToUnlock(data.Serial, data.Activation, data.Unlock);
            //Erfolg anzeigen und Datensatz sichern
            if (unlock)
            {
                data.SetIsUnlocked(true, true);
            }

            return data;
        }

        /// <summary>
        /// Wird aufgerufen wenn Registrierungsfenster geschlossen wird
        /// </summary>
        public static void CloseRegistration(string productname, string productversion, UserData data)
        {
            if (data.HasUnsavedChanges)
            {
                bool save = UserDataManager.SaveUserData(productname, productversion, data);
                if (save)
                {
                    LicenceManager.getInstance().WriteLic(productname, productversion, false, false);                    
                }
            }
        }

        /// <summary>
        /// Prüft ob die eingegebene Mailadresse eine gültige Mailadresse ist
        /// </summary>
        /// <param name="email">Die zu prüfende Mailadresse</param>
        /// <returns>Gibt Wahrheitswert zurück ob Anfang gültiger Mailadresse ist</returns>
        public static bool CheckIsMail(string email)
        {
            return email.IsEmail();
        }

        #endregion Methods 
    }
}
