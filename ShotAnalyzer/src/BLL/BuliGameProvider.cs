/*
 * Loads and saves a BuliGameConfig as XML in the file BuliGame.cfg, inside a ShotAnalyzer folder
 * under the common application data folder. ActualConfig starts null. Load returns false and keeps
 * ActualConfig when a folder or the file is missing or reading fails. Save creates the
 * ShotAnalyzer folder when needed and overwrites the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{
  public class BuliGameProvider
  {
    #region Properties
    public BuliGameConfig ActualConfig { get; set; }

    #endregion

    public Boolean Load()
    {
      try
      {
        String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        // The trailing backslash lets the folder and file names below be appended directly.
        if (!folderPath.EndsWith("\\"))
          folderPath += "\\";

        if (!Directory.Exists(folderPath))
          return false;

        folderPath += "ShotAnalyzer\\";
        if (!Directory.Exists(folderPath))
          return false;

        folderPath += "BuliGame.cfg";
        if (!File.Exists(folderPath))
          return false;
        using (StreamReader file = new StreamReader(folderPath))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(BuliGameConfig));
          BuliGameConfig instance = (BuliGameConfig)serializer.Deserialize(file);

          this.ActualConfig = instance;
        }
        return true;
      }
      catch
      {
      }

      return false;
    }

    public Boolean Save()
    {
      String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      if (!folderPath.EndsWith("\\"))
        folderPath += "\\";

      if (!Directory.Exists(folderPath))
        return false;

      folderPath += "ShotAnalyzer\\";
      if (!Directory.Exists(folderPath))
        Directory.CreateDirectory(folderPath);
      folderPath += "BuliGame.cfg";

      // ActualConfig must be set before Save, since its runtime type is serialized. Save catches
      // nothing, so I/O and serialization errors reach the caller.
      XmlSerializer serializer = new XmlSerializer(this.ActualConfig.GetType());
      using (StreamWriter file = new StreamWriter(folderPath))
        serializer.Serialize(file, this.ActualConfig);

      return true;
    }
  }
}
