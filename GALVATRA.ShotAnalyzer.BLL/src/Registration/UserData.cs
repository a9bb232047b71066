using System;

namespace GALVATRA.ShotAnalyzer.BLL.Registration
{
    public class UserData
    {
        public UserData(
            string comp, bool female, string firstn, string lastn, string street, string postl, string city,
            string country, string mail, string tele, string serial, string act, string unlock)
        {
            m_company = comp;
            m_female = female;
            m_firstname = firstn;
            m_lastname = lastn;
            m_street = street;
            m_city = city;
            m_postalCode = postl;
            m_country = country;
            m_email = mail;
            m_telephon = tele;
            m_serial = serial;
            m_activation = act;
            m_unlock = unlock;
            m_hasUnsavedChanges = false;
            m_isUnlocked= false;
        }
        public UserData() 
        {
            m_company = "";
            m_firstname = "";
            m_lastname = "";
            m_street = "";
            m_city = "";
            m_postalCode = "";
            m_country = "";
            m_email = "";
            m_telephon = "";
            m_serial = "";
            m_activation = "";
            m_unlock = "";
            m_hasUnsavedChanges = false;
            m_isUnlocked = false;
        }

        private string m_company = "";      
        private bool m_female;              
        private string m_firstname = "";    
        private string m_lastname = "";     
        private string m_street = "";       
        private string m_city = "";         
        private string m_postalCode = "";   
        private string m_email = "";        
        private string m_telephon = "";     
        private string m_serial = "";       
        private string m_activation = "";   
        private string m_unlock = "";       
        private string m_country = "";
        private bool m_hasUnsavedChanges;
        private bool m_isUnlocked;

        public bool HasUnsavedChanges
        {
            get { return m_hasUnsavedChanges; }
        }

        public bool GetIsUnlocked()
        {
            return m_isUnlocked;
        }
        public void SetIsUnlocked(bool isUnlocked, bool changedByUser)
        {
            m_isUnlocked = isUnlocked;
            m_hasUnsavedChanges = changedByUser;
        }

        public string Company
        {
            get { return m_company; }
            set { CheckChanged(m_company, value); m_company = value; }
        }
        public bool Female
        {
            get { return m_female; }
            set { CheckChanged(m_female, value); m_female = value; }
        }
        public string Firstname
        {
            get { return m_firstname; }
            set { CheckChanged(m_firstname, value); m_firstname = value; }
        }
        public string Lastname
        {
            get { return m_lastname; }
            set { CheckChanged(m_lastname, value); m_lastname = value; }
        }
        public string Street
        {
            get { return m_street; }
            set { CheckChanged(m_street, value); m_street = value; }
        }
        public string City
        {
            get { return m_city; }
            set { CheckChanged(m_city, value); m_city = value; }
        }
        public string PostalCode
        {
            get { return m_postalCode; }
            set { CheckChanged(m_postalCode, value); m_postalCode = value; }
        }
        /// <summary>
        /// Land der Registrierung (geht in die Kopie der Daten erstmal nicht ein!)
        /// </summary>
        public string Country 
        {
            get { return m_country; }
            set { CheckChanged(m_country, value); m_country = value; }
        }
        public string Email
        {
            get { return m_email; }
            set { CheckChanged(m_email, value); m_email = value; }
        }
        public string Telephon
        {
            get { return m_telephon; }
            set { CheckChanged(m_telephon, value); m_telephon = value; }
        }
        public string Serial
        {
            get { return m_serial; }
            set { CheckChanged(m_serial, value); m_serial = value; }
        }
        public string Activation
        {
            get { return m_activation; }
            set { CheckChanged(m_activation, value); m_activation = value; }
        }
        public string Unlock
        {
            get { return m_unlock; }
            set { CheckChanged(m_unlock, value); m_unlock = value; }
        }

        private void CheckChanged(string oldvalue, string newvalue)
        {
            if (oldvalue != newvalue)
            {
                m_hasUnsavedChanges = true;
            }
        }
        private void CheckChanged(bool oldvalue, bool newvalue)
        {
            if (oldvalue != newvalue)
            {
                m_hasUnsavedChanges = true;
            }
        }
    }
    public class EventArgsUserReg : EventArgs
    {
        public EventArgsUserReg(UserData data)
        {
            m_userdata = data;
        }

        UserData m_userdata;
        public UserData RegistraionUserData
        {
            get { return m_userdata; }
        }

    }
}
