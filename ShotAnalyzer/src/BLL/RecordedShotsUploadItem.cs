/*
 * Data holder for one file's name, hash value and content, all strings, with no checks linking
 * them.
 */
using GALVATRA.ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{
   public class RecordedShotsUploadItem
   {
      public string FileName
      {
         get;
         set;
      }

      public string FileHashValue
      {
         get;
         set;
      }

      public string FileContent
      {
         get;
         set;
      }
   }
}
