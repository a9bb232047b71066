/*
 * Holds a queue command's name, which defaults to "Unknown" when none is given.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE.Messages
{
    public class QueueCommand
    {
        public QueueCommand()
        {
            Name = "Unknown";
        }
        public QueueCommand(string commandName)
        {
            // Stored unchecked, so a null or empty name is kept.
            Name = commandName;
        }

        public string Name { get; set; }
    }
}
