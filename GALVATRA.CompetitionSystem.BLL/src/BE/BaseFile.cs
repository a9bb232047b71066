/*
 * Holds a file's name together with its content as a string.
 */
namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class BaseFile
    {
        public BaseFile()
        {
        }

        public string FileName { get; set; }

        public string Content { get; set; }
    }
}
