using System.Globalization;

namespace Bravorio.Communication.BravorioApi.Contracts
{
    /// <summary>
    /// A device on the LON network: subnet (the lane), node and neuron ID. Node 0 addresses every
    /// device of the subnet.
    /// </summary>
    public class BravorioDevice
    {
        /// <summary>
        /// Needed by the JSON serializer, which rebuilds the device on the other side of the hub.
        /// </summary>
        public BravorioDevice()
        {
        }

        public BravorioDevice(int subnet, int node, string neuronString)
        {
            Subnet = subnet;
            Node = node;
            NeuronString = neuronString;
        }

        public int Subnet { get; set; }

        public int Node { get; set; }

        public string NeuronString { get; set; }

        /// <summary>
        /// Same form as the device's LON path, e.g. "ABC_S2_N5".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_S{1}_N{2}", NeuronString, Subnet, Node);
        }
    }
}
