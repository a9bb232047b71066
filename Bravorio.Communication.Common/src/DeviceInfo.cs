using System;
using System.Data;

namespace Bravorio.Communication.Common.DeviceInfo
{
    /// <summary>
    /// The list of devices connected to the CommService: one row per device, its ID (the logical
    /// path) and a text about it. It travels as Base64 of WriteXml, so it needs a table name.
    /// </summary>
    public class DeviceInfoDataTable : DataTable
    {
        public DeviceInfoDataTable()
            : base("DeviceInfo")
        {
            Columns.Add("DeviceID", typeof (string));
            Columns.Add("Info", typeof (string));
        }

        public DeviceInfoRow AddDeviceInfoRow(string deviceID, string info)
        {
            var row = (DeviceInfoRow) NewRow();
            row.DeviceID = deviceID;
            row.Info = info;
            Rows.Add(row);

            return row;
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new DeviceInfoRow(builder);
        }

        protected override Type GetRowType()
        {
            return typeof (DeviceInfoRow);
        }
    }

    public class DeviceInfoRow : DataRow
    {
        internal DeviceInfoRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        public string DeviceID
        {
            get { return (string) this["DeviceID"]; }
            set { this["DeviceID"] = value; }
        }

        public string Info
        {
            get { return (string) this["Info"]; }
            set { this["Info"] = value; }
        }
    }
}
