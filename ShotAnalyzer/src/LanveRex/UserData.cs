/*
 * Holds one registration record with contact fields, serial, activation and unlock strings, plus
 * two flags. Every property setter compares the incoming value with the stored one and sets
 * HasUnsavedChanges when they differ. Apart from the constructors, only SetIsUnlocked assigns the
 * flag, so after an edit it stays set until SetIsUnlocked is called with changedByUser false. The
 * unlocked state has its own getter and setter and bypasses the change check.
 */
namespace LanveRex
{
    public class UserData
    {
        private string m_company = "";
        private bool m_female = false;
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
        /// <summary>
        /// Becomes true after any setter call that changes a value; "" and null count as different,
        /// so setting null over "" marks a change.
        /// </summary>
        private bool m_hasUnsavedChanges = false;
        /// <summary>
        /// Starts false in both constructors; only SetIsUnlocked changes it.
        /// </summary>
        private bool m_isUnlocked = false;
        private string m_country = "";

        public UserData(string comp, bool female, string firstn, string lastn, string street, string postl, string city, string country, string mail, string tele, string serial, string act, string unlock)
        {
            this.m_company = comp;
            this.m_female = female;
            this.m_firstname = firstn;
            this.m_lastname = lastn;
            this.m_street = street;
            this.m_city = city;
            this.m_postalCode = postl;
            this.m_country = country;
            this.m_email = mail;
            this.m_telephon = tele;
            this.m_serial = serial;
            this.m_activation = act;
            this.m_unlock = unlock;
            m_hasUnsavedChanges = false;
            m_isUnlocked = false;
        }

        /// <summary>
        /// Restores the same empty-string defaults as the field initializers, so a blank record has
        /// no null strings and no pending changes.
        /// </summary>
        public UserData()
        {
            this.m_company = "";
            this.m_firstname = "";
            this.m_lastname = "";
            this.m_street = "";
            this.m_city = "";
            this.m_postalCode = "";
            this.m_country = "";
            this.m_email = "";
            this.m_telephon = "";
            this.m_serial = "";
            this.m_activation = "";
            this.m_unlock = "";
            m_hasUnsavedChanges = false;
            m_isUnlocked = false;
        }

        public bool HasUnsavedChanges { get { return m_hasUnsavedChanges; } }



        public bool GetIsUnlocked() { return m_isUnlocked; }

        /// <summary>
        /// The second argument overwrites the change flag outright: SetIsUnlocked(true, false)
        /// after edits clears HasUnsavedChanges, and SetIsUnlocked(false, true) sets it even when
        /// the unlocked state did not change.
        /// </summary>
        public void SetIsUnlocked(bool isUnlocked, bool changedByUser)
        {
            m_isUnlocked = isUnlocked;
            m_hasUnsavedChanges = changedByUser;
        }

        public string Company
        {
            get { return m_company; }
            // Assigning an equal value leaves HasUnsavedChanges untouched, e.g. setting Company to
            // "" on a blank record.
            set { CheckChanged(this.m_company, value); this.m_company = value; }
        }

        public bool Female
        {
            get { return m_female; }
            set { CheckChanged(this.m_female, value); this.m_female = value; }
        }

        public string Firstname
        {
            get { return m_firstname; }
            set { CheckChanged(this.m_firstname, value); this.m_firstname = value; }
        }

        public string Lastname
        {
            get { return m_lastname; }
            set { CheckChanged(this.m_lastname, value); this.m_lastname = value; }
        }

        public string Street
        {
            get { return m_street; }
            set { CheckChanged(this.m_street, value); this.m_street = value; }
        }

        public string City
        {
            get { return m_city; }
            set { CheckChanged(this.m_city, value); this.m_city = value; }
        }

        public string PostalCode
        {
            get { return m_postalCode; }
            set { CheckChanged(this.m_postalCode, value); this.m_postalCode = value; }
        }
        public string Country
        {
            get { return m_country; }
            set { CheckChanged(this.m_country, value); this.m_country = value; }
        }

        public string Email
        {
            get { return m_email; }
            set { CheckChanged(this.m_email, value); this.m_email = value; }
        }

        public string Telephon
        {
            get { return m_telephon; }
            set { CheckChanged(this.m_telephon, value); this.m_telephon = value; }
        }

        public string Serial
        {
            get { return m_serial; }
            set { CheckChanged(this.m_serial, value); this.m_serial = value; }
        }

        public string Activation
        {
            get { return m_activation; }
            set { CheckChanged(this.m_activation, value); this.m_activation = value; }
        }

        public string Unlock
        {
            get { return m_unlock; }
            set { CheckChanged(this.m_unlock, value); this.m_unlock = value; }
        }

        private void CheckChanged(string oldvalue, string newvalue)
        {
            // String != compares content, not reference, so an equal string from elsewhere never
            // counts as a change.
            if (oldvalue != newvalue)
            {
                m_hasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Overload for the Female setter, the only bool property routed through the change check.
        /// </summary>
        private void CheckChanged(bool oldvalue, bool newvalue)
        {
            if (oldvalue != newvalue)
            {
                m_hasUnsavedChanges = true;
            }
        }
    }
}
