/*
 * Manages only the async queue infrastructure: Start creates it, and Stop closes its connection if
 * one exists. Stop swallows any exception and holds no user or competition state.
 */
using GALVATRA.CompetitionSystem.BLL.RabbitMQ;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Services
{

    public class CompetitionSystemServiceAsync
    {
        QueueInfrastructureAsync infrastructureAsync;



        public void Start()
        {
            this.infrastructureAsync = new QueueInfrastructureAsync();
        }

        public void Stop()
        {

            try
            {
                if (this.infrastructureAsync != null && this.infrastructureAsync.Connection != null)
                {
                    this.infrastructureAsync.Connection.Close();
                }

            }
            catch (Exception) { }

        }


    }
}
