using System.Linq;
using System.Text;
using Bravorio.Communication.Common;
using Xunit;

namespace Bravorio.Communication.Common.Tests
{
    public class RemoteCommandTests
    {
        [Fact]
        public void StreamOfSeveralCommandsAndOneCutShortReadsBack()
        {
            byte[] first = new RemoteCommand("CS\\Api", "CS\\LonDriver\\Neuron_S1_N2", "RCICommand", new byte[] { 0x40, 0x41 }).ToStream();
            byte[] second = new RemoteCommand("", "CS", "RequestClientInfo", "").ToStream();
            byte[] third = new RemoteCommand("CS", "CS\\Api", "AnswerClientInfo", "Api").ToStream();
            byte[] stream = first.Concat(second).Concat(third.Take(third.Length - 4)).ToArray();

            byte[] incomplete;
            byte[][] commands = RemoteCommand.CommandsFromStream(stream, out incomplete);

            Assert.Equal(2, commands.Length);
            RemoteCommand read = RemoteCommand.FromStream(commands[0]);
            Assert.Equal("CS\\Api", read.LogicalDestination);
            Assert.Equal("CS\\LonDriver\\Neuron_S1_N2", read.LogicalSource);
            Assert.Equal("RCICommand", read.Command);
            Assert.Equal("40 41", read.Parameter);
            Assert.Equal("SingleNode", read.SendType);
            Assert.Equal("RequestClientInfo", RemoteCommand.FromStream(commands[1]).Command);

            // the cut-short message comes back whole once its rest arrives
            commands = RemoteCommand.CommandsFromStream(incomplete.Concat(third.Skip(third.Length - 4)).ToArray(), out incomplete);
            Assert.Equal("AnswerClientInfo", RemoteCommand.FromStream(commands.Single()).Command);
            Assert.Empty(incomplete);
        }
    }
}
