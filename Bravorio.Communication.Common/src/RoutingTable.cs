using System.Data;

namespace Bravorio.Communication.Common.RoutingTable
{
    /// <summary>
    /// The routing table a client hands to the CommService: each row maps a logical path to the
    /// alias the client sends to and receives from. It travels as Base64 of WriteXml, so it needs
    /// a table name.
    /// </summary>
    public class RoutingTableDataTable : DataTable
    {
        public RoutingTableDataTable()
            : base("RoutingTable")
        {
            Columns.Add("Path", typeof (string));
            Columns.Add("Alias", typeof (string));
        }

        public DataRow AddRoutingTableRow(string path, string alias)
        {
            return Rows.Add(path, alias);
        }
    }
}
