/*
 * Event arguments that carry one UserData instance, fixed at construction and exposed read-only.
 */
using System;

namespace LanveRex
{
    public class EventArgsUserReg : EventArgs
    {
        private UserData m_userdata;

        public EventArgsUserReg(UserData data)
        {
            m_userdata = data;
        }

        public UserData RegistraionUserData
        {
            get { return m_userdata; }
        }
    }
}
