/*
 * Keeps the in-memory shooter list, with a selection flag on each entry, and stores it with
 * BinaryFormatter. The whole list goes to ShooterList.dat under common application data, and
 * single shooters go to user-chosen .dse files. Entries are matched by their ToString text rather
 * than by reference, so selecting, adding and deleting all accept a different instance with equal
 * text. Adding and selecting clear every flag before setting one. Imports go through a nested
 * binder that resolves only a listed set of types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Windows.Forms;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class ShooterProvider : BaseProvider
    {
        public ShooterProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider)
            : base(loggerProvider, configurationProvider)
        {
        }

        /// <summary>
        /// Null until it is loaded or created; CreateTestShooter and UnSelectAll create an empty
        /// collection when needed.
        /// </summary>
        public ObservableCollection<Shooter> ShooterListe { get; set; }

        /// <summary>
        /// Der ausgewählte Schütze der Liste, null ohne Liste oder Auswahl.
        /// </summary>
        public Shooter CurrentShooter
        {
            get { return ShooterListe?.FirstOrDefault(n => n.IsSelected); }
        }

        /// <summary>
        /// Other entries keep their flags, so if one was already selected, CurrentShooter still
        /// returns the first selected entry in list order.
        /// </summary>
        public void CreateTestShooter()
        {
            Shooter s = new Shooter();

            s.Vorname = "Max";
            s.Nachname = "Mustermann";
            s.Verein = "Testverein e.V.";
            s.IsSelected = true;
            s.CornSetting = new CornSetting();

            if(ShooterListe == null)
            {
                ShooterListe = new ObservableCollection<Shooter>();
            }
                      
            ShooterListe.Add(s);
            SaveShooterList();
        }

        // load shooter list
        public bool LoadShooterList()
        {
            try
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                if (!dir.EndsWith("\\"))
                    dir += "\\";

                if (!Directory.Exists(dir))
                    return false;

                dir += "ShotAnalyzer\\";

                if (!Directory.Exists(dir))
                    return false;

                dir += "ShooterList.dat";

                if (!File.Exists(dir)) return false;

                // If opening or deserializing throws, the catch returns false and ShooterListe
                // keeps its previous value, because the assignment runs only after Deserialize
                // returns.
                using(Stream stream = File.Open(dir, FileMode.Open))
                {
                    BinaryFormatter bin = new BinaryFormatter();
                    ShooterListe = (ObservableCollection<Shooter>)bin.Deserialize(stream);
                }

                return true;
            }
            catch
            {

            }

            return false;
        }

        // save shooter list
        public bool SaveShooterList()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if (!dir.EndsWith("\\"))
                dir += "\\";

            if (!Directory.Exists(dir))
                return false;

            dir += "ShotAnalyzer\\";

            // Unlike LoadShooterList, this creates the ShotAnalyzer folder; I/O and serialization
            // errors propagate because nothing here catches them.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            dir += "ShooterList.dat";

            // FileMode.Truncate throws on a missing file, so an empty file is created first; the
            // empty using statement only opens and closes it.
            if (!File.Exists(dir))
            {
                using (Stream stream = File.Open(dir, FileMode.Create))
                    ;
            }

            using (Stream stream = File.Open(dir, FileMode.Truncate))
            {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(stream, ShooterListe);                     
            }

            return true;
        }


        /// <summary>
        /// Creating the list here lets AddShooter and ChangeSelection enumerate it right after this
        /// call.
        /// </summary>
        public void UnSelectAll()
        {
            if (ShooterListe == null)
            {
                ShooterListe = new ObservableCollection<Shooter>();
            }

            foreach(Shooter s in ShooterListe)
            {
                s.IsSelected = false;
            }
        }

        public void ChangeSelection(Shooter s)
        {
            UnSelectAll();

            foreach (Shooter shooter in ShooterListe)
            {
                // The match is by text because the argument may be another instance, such as an
                // imported shooter; with no match, every entry stays unselected.
                if (shooter.ToString().Equals(s.ToString()))
                {
                    shooter.IsSelected = true;
                    break;
                }
            }
        }

        public void AddShooter(Shooter s)
        {
            // One name is enough; only a shooter whose first and last names are both null or empty
            // is ignored.
            if (string.IsNullOrEmpty(s.Vorname) && string.IsNullOrEmpty(s.Nachname)) return;           

            UnSelectAll();

            // A duplicate by text is not added, and ChangeSelection then selects the existing
            // entry rather than the passed object.
            if (ShooterListe.Where(n => n.ToString() == s.ToString()).FirstOrDefault() == null)
            {
                try
                {
                    ShooterListe.Add(s);
                }
                catch (Exception) { }
            }

            ChangeSelection(s);
        }

        public void DeleteShooter(Shooter s)
        {

            Shooter foundShooter = ShooterListe.Where(n => n.ToString() == s.ToString()).FirstOrDefault();

            if (foundShooter != null)
            {
                // The selection passes to the first other entry before removal, so deleting the
                // selected first of three entries selects the second and CurrentShooter stays
                // non-null.
                if (foundShooter.IsSelected)
                {
                    UnSelectAll();

                    Shooter nextShooter = ShooterListe.FirstOrDefault(n => n != foundShooter);

                    if (nextShooter != null)
                    {
                        nextShooter.IsSelected = true;
                    }
                }

                // The change stays in memory until SaveShooterList runs.
                ShooterListe.Remove(foundShooter);
            }
        }

        public void ExportShooter(Shooter s)
        {       
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Filter = "DSE Shooter-File (*.dse)|*.dse";

            dlg.FileName = s.Vorname;

            if(s.Nachname != null)
            {
                dlg.FileName = dlg.FileName + "_" + s.Nachname;
            }

            // The name is the first name, then "_" and the last name when it is not null, then a
            // yy-MM-dd_HH-mm-ss timestamp and ".dse", for example "Max_Mustermann_" followed by
            // the timestamp.
            dlg.FileName = dlg.FileName + "_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + ".dse";

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string file = dlg.FileName;

                    if (!File.Exists(file))
                    {
                        using (Stream stream = File.Open(file, FileMode.Create))
                            ;
                    }

                    using (Stream stream = File.Open(file, FileMode.Truncate))
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, s);
                    }
                }
                catch (Exception)
                {

                }

            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or reading fails, including for a rejected
        /// type; the result is not added to ShooterListe.
        /// </summary>
        public Shooter ImportShooter()
        {
            Shooter s = null;

            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "DSE Shooter-File (*.dse)|*.dse";

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string file = dlg.FileName;

                    using (Stream stream = File.Open(file, FileMode.Open))
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Binder = new ShooterBinder();
                        s = (Shooter)bin.Deserialize(stream);
                    }
                }
                catch (Exception)
                {

                }

            }


            return s;
        }

        private sealed class ShooterBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With false, GetType returns null for an unresolvable name instead of throwing,
                // and null is rejected like a disallowed type; Deserialize passes the exception on
                // to the catch in ImportShooter.
                Type t = Type.GetType(typeName + ", " + assemblyName, false);
                if (t == null || !IsAllowed(t))
                    throw new SerializationException("Type not allowed: " + typeName);
                return t;
            }

            /// <summary>
            /// Arrays are checked by element type, and generic types by their definition and then
            /// each type argument; List&lt;string&gt; passes, while Dictionary&lt;string,
            /// object&gt; fails because object is in none of the accepted groups.
            /// </summary>
            private static bool IsAllowed(Type t)
            {
                if (t.IsArray) return IsAllowed(t.GetElementType());
                if (t.IsGenericType)
                {
                    string ns = t.Namespace;
                    if (t.Assembly != typeof(Shooter).Assembly && ns != "System.Collections.Generic" && ns != "System.Collections.ObjectModel" && t.GetGenericTypeDefinition() != typeof(Nullable<>))
                        return false;
                    return t.GetGenericArguments().All(IsAllowed);
                }
                // A shooter file also holds the sight colours, the passport photo and the holding area points.
                return t.Assembly == typeof(Shooter).Assembly || t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid)
                    || t == typeof(System.Drawing.Color) || t == typeof(System.Drawing.Bitmap) || t == typeof(System.Windows.Point);
            }
        }

    }
}
