/*
 * Loads and saves a PreviewConfig as XML in the file Preview.cfg, inside a ShotAnalyzer folder
 * under the common application data folder. The constructor sets a default config, so Save works
 * without a Load first and a failed Load keeps the current values. Load reports failure as false,
 * while Save returns false only when the base folder is missing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ShotAnalyzer.BE;

namespace ShotAnalyzer.BLL
{
  public class PreviewProvider
  {
    #region Properties
    public PreviewConfig ActualConfig { get; set; }
    #endregion

    #region Constructors
    public PreviewProvider()
    {
      this.ActualConfig = new PreviewConfig();
    }
    #endregion

    #region IO
    public Boolean Load()
    {
      try
      {
        String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        if (!folderPath.EndsWith("\\"))
          folderPath += "\\";

        if (!Directory.Exists(folderPath))
          return false;

        folderPath += "ShotAnalyzer\\";
        if (!Directory.Exists(folderPath))
          return false;

        folderPath += "Preview.cfg";
        if (!File.Exists(folderPath))
          return false;
        using (StreamReader file = new StreamReader(folderPath))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(PreviewConfig));
          PreviewConfig instance = (PreviewConfig)serializer.Deserialize(file);

          // ActualConfig is replaced only after a complete successful read, so a missing or
          // unreadable file leaves it unchanged.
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
      folderPath += "Preview.cfg";

      // Exceptions from serializing or writing are not caught here and reach the caller.
      XmlSerializer serializer = new XmlSerializer(this.ActualConfig.GetType());
      // StreamWriter overwrites an existing Preview.cfg.
      using (StreamWriter file = new StreamWriter(folderPath))
        serializer.Serialize(file, this.ActualConfig);

      return true;
    }
    #endregion
  }
}
