/*
 * Gives each new entity a fresh Guid and UTC creation and modification times. Setting Id also
 * recomputes HexId from it, so HexId follows the current Id and is left out of JSON.
 */
using GALVATRA.CompetitionSystem.BLL.Extension;
using Newtonsoft.Json;
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class BaseEntity
    {
        private Guid id;
        public BaseEntity()
        {
            Id = Guid.NewGuid();
            // DateTime.Now is local time, and ToUniversalTime turns it into UTC.
            Created = DateTime.Now.ToUniversalTime();
            Modified = DateTime.Now.ToUniversalTime();
        }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                this.HexId = id.ToHex();
            }
        }

        [JsonIgnore]
        public string HexId { get; private set; } = string.Empty;
    }
}
