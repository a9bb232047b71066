/*
 * Holds a read-only description of one network device, made up of its name, description, index and
 * MAC string. The constructor fixes all four values, since every backing field is readonly and
 * only getters are exposed.
 */
namespace GALVATRA.ShotAnalyzer.BE.WinPCap
{
    public class NetworkDevices
    {
        #region 成员变量
        private readonly int mDeviceIndex;
        private readonly string mName;
        private readonly string mDescription;
        private readonly string mMac;
        #endregion


        public NetworkDevices(string name,string description,int index,string mac)
        {
            mName = name;
            mDescription = description;
            mDeviceIndex = index;
            mMac = mac;
        }


        #region 属性
        public string Name
        {
            get
            {
                return mName;
            }
        }
        public string Description
        {
            get
            {
                return mDescription;
            }
        }
        public int DeviceIndex
        {
            get
            {
                return mDeviceIndex;
            }
        }

        //Mac地址属性
        public string MAC
        {
            get
            {
                return mMac;
            }
        }
        #endregion

        /// <summary>
        /// Returns only the name, so anything that formats the object as text shows the device name
        /// rather than the type name.
        /// </summary>
        public override string ToString()
        {
          return mName;
        }
    }
}
