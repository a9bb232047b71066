/*
 * Loads, stores, checks and sends the registration data held in a UserData object. ReadXML and
 * SaveUserData share one layout on disk: a fixed-name registration XML file with German element
 * names, in a per-product folder under the common application data directory, so a file written by
 * SaveUserData is what ReadXML later finds. CheckUserDaten gates SendMailDataUnlock and PrintData,
 * which build German letter text from the same fields and hand it to MAPI or Print. Failures come
 * back as false or an empty UserData rather than an exception, except for a null UserData passed
 * to the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows;

namespace GALVATRA.ShotAnalyzer.BLL.Registration
{
    public class UserDataManager
    {

        /// <summary>
        /// Get userdata from file GALVATRA_Registrierung.xml(s) in %ProgramData%\[company]\[productname][mainVersion]
        /// If there are more than 1 registration files only the last one is used. If no file exists an empty UserData object will be returned.
        /// </summary>
        /// <param name="productname">Name of the product.</param>
        /// <param name="productversion">Version of the product version (format &lt;mainversion&gt;.&lt;v1&gt;.&lt;v2&gt;).</param>
        /// <returns>Userdata object</returns>
        public static UserData ReadXML(string productname, string productversion)
        {
            // Starts from the common application data folder; the search below looks for product
            // folders beneath it and takes registration files only from those folders.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The CalneLin folder is appended only when the base path lacks a trailing backslash.
            // If the base path already ends in one, the search runs over the whole of ProgramData.
            if (!path.EndsWith("\\"))
                path += "\\CalneLin\\";
            // Only the part before the first dot is kept, so "3.1.2" gives "3" and every minor
            // version of one main version shares a registration; a version without a dot is used
            // whole.
            string version = productversion.Split('.')[0];

            if (Directory.Exists(path))
            {
                // For productname "App" and version "3.1.2" the pattern is "App3*", which matches
                // the "App3.1.2" folder SaveUserData creates; the search is recursive, so matches
                // at any depth are collected.
                string[] dirs = Directory.GetDirectories(path, productname + version + "*", SearchOption.AllDirectories);

                if (dirs.Length == 0)
                {
                    return new UserData();
                }
                else
                {
                    int fileCount = 0;
                    List<string> filesPath = new List<string>();
                    // Only folders that directly contain the registration file are kept; matching
                    // folders without it are ignored.
                    foreach (string dir in dirs)
                    {
                        if (File.Exists(dir + "\\GALVATRA_Registrierung.xml"))
                        {
                            filesPath.Add(dir + "\\GALVATRA_Registrierung.xml");
                            fileCount++;
                        }
                    }

                    if (filesPath.Count == 0)
                    {
                        return new UserData();
                    }
                    else
                    {
                        // Starts empty so that if every candidate file fails to parse, the caller
                        // still gets a blank record rather than null.
                        UserData data = new UserData();

                        // Each file that parses replaces the previous result, so the data comes
                        // from the last readable file in the order GetDirectories returned the
                        // folders; an unreadable or incomplete file leaves the earlier result in
                        // place.
                        foreach (string p in filesPath)
                        {
                            try
                            {
                                XmlDocument xmldoc = new XmlDocument();
                                // With no resolver, Load does not fetch external DTDs or entities
                                // referenced by the file.
                                xmldoc.XmlResolver = null;
                                xmldoc.Load(p);
                                // Firma and the other elements read without a null check are
                                // required: a missing one leaves node null, the InnerText access
                                // throws, and the catch below skips the whole file.
                                XmlNode node = xmldoc.DocumentElement.SelectSingleNode("Firma");
                                string comp = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Anrede");
                                bool female = false;
                                // Anrede is optional and accepts "1" as well as the text
                                // SaveUserData writes with bool.ToString, compared
                                // case-insensitively, so "True", "true" and "1" mean female and
                                // anything else, or no element, means not.
                                if (node != null)
                                    female = node.InnerText.Equals("1") || node.InnerText.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

                                node = xmldoc.DocumentElement.SelectSingleNode("Vorname");
                                string firstn = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Nachname");
                                string lastn = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Strasse");
                                string street = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("PLZ");
                                string postl = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Stadt");
                                string city = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Land");
                                // Land is optional; a file without it is read with "Germany" as
                                // the country.
                                string country = "Germany";
                                if (node != null)
                                    country = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Mail");
                                string mail = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("Telefon");
                                string tele = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("PSerial");
                                string serial = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("ASerial");
                                string act = node.InnerText;

                                node = xmldoc.DocumentElement.SelectSingleNode("FSerial");
                                string unlock = node.InnerText;

                                // Produkt, Version and ActivateCode, which SaveUserData also
                                // writes, are not read back here.
                                data = new UserData(comp, female, firstn, lastn, street, postl, city, country, mail, tele, serial, act, unlock);
                            }
                            catch
                            {
                                //go to next file.
                            }
                        }
                        return data;
                    }
                }
            }
            else
                return new UserData();
        }

        /// <summary>
        /// Saves userdata in file GALVATRA_Registrierung.xml to %ProgramData%\[company]\[productname][productversion]\.
        /// </summary>
        /// <param name="productname">Name of product.</param>
        /// <param name="productversion">Version of the product version (format &lt;mainversion&gt;.&lt;v1&gt;.&lt;v2&gt;).</param>
        /// <param name="data">Registration-data.</param>
        /// <returns>Returns if the data is saved or not.</returns>
        public static bool SaveUserData(string productname, string productversion, UserData data)
        {
            // Any exception, from creating the folder, opening the file or writing it, is
            // swallowed and becomes a false result.
            try
            {
                // The target folder is productname plus the full productversion, e.g. "App3.1.2",
                // while ReadXML searches by main version only and still finds it through "App3*";
                // CreateDirectory builds every missing folder on the way.
                string path;
                //userdata save xml
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                //Create Folder 'CalneLin\<productname><productversion>\
                if (!path.EndsWith("\\"))
                    path += "\\CalneLin\\" + productname + productversion + "\\";
                //Look if folder exists
                if (!(Directory.Exists(path)))
                    Directory.CreateDirectory(path);

                // XmlWriter.Create overwrites an existing file at this path, so saving replaces
                // the previous registration for this exact version.
                using (XmlWriter writer = XmlWriter.Create(path + "GALVATRA_Registrierung.xml"))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Registrierung");
                    writer.WriteElementString("Firma", data.Company);
                    // Female is written as "True" or "False", which ReadXML's Anrede check
                    // accepts.
                    writer.WriteElementString("Anrede", data.Female.ToString());
                    writer.WriteElementString("Vorname", data.Firstname);
                    writer.WriteElementString("Nachname", data.Lastname);
                    writer.WriteElementString("Strasse", data.Street);
                    writer.WriteElementString("PLZ", data.PostalCode);
                    writer.WriteElementString("Stadt", data.City);
                    writer.WriteElementString("Land", data.Country);
                    writer.WriteElementString("Mail", data.Email);
                    writer.WriteElementString("Telefon", data.Telephon);
                    writer.WriteElementString("PSerial", data.Serial);
                    writer.WriteElementString("ASerial", data.Activation);
                    writer.WriteElementString("FSerial", data.Unlock);
                    // Product name and full version are stored with the record; ReadXML does not
                    // use them.
                    writer.WriteElementString("Produkt", productname);
                    writer.WriteElementString("Version", productversion);
                    // The value from Registrierung.U86DO is encrypted with a fixed key via
                    // EncDec.Encrypt and then hex-encoded by StaticHelpers.StringToHex, which
                    // writes each character code as uppercase hex, e.g. "AB" becomes "4142".
                    string code = Registrierung.U86DO();
                    code = StaticHelpers.StringToHex(EncDec.Encrypt(code, "KEY_PLACEHOLDER_"));
                    writer.WriteElementString("ActivateCode", code);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();

                    // Returning inside the using block still disposes the writer, which flushes
                    // and closes the file before the caller sees true.
                    return true;
                }
            }
            catch
            {
                //nothing to do
            }
            return false;
        }

        /// <summary>
        /// Returns true only when first name, last name, street, postal code, city and email are
        /// all non-empty and the email passes StaticHelpers.IsEmail; company, telephone, country
        /// and the serial fields are not checked, and a null data throws NullReferenceException.
        /// </summary>
        public static bool CheckUserDaten(UserData data)
        {
            // The || chain short-circuits, so IsEmail is reached only with a non-empty email and
            // never receives null.
            if (string.IsNullOrEmpty(data.City) || string.IsNullOrEmpty(data.Email) || string.IsNullOrEmpty(data.Firstname)
                || string.IsNullOrEmpty(data.Lastname) || string.IsNullOrEmpty(data.PostalCode) || string.IsNullOrEmpty(data.Street)
                || !StaticHelpers.IsEmail(data.Email))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a German order request whose billing fields are left blank for the sender to fill
        /// in, with only the email and the closing name filled, and passes it to MAPI.SendMailPopup
        /// with a subject such as "Bestellung - App 3.1.2 -"; returns false if building or sending
        /// throws.
        /// </summary>
        public static bool SendMailDataSerial(string name, string mail, string productname, string productversion)
        {
            var logText = new System.Text.StringBuilder();
            try
            {
                
                MAPI m = new MAPI();
                // Each line gets AppendLine's newline plus an explicit "\n", which leaves an empty
                // line between blocks.
                logText.AppendLine(@"Sehr geehrte Damen und Herren," + "\n");
                logText.AppendLine(@"hiermit möchte ich das Produkt """ + productname + " " + productversion + @""" erwerben!" + "\n");

                logText.AppendLine(@"Kontaktdaten für Rechnungsstellung" + "\n");
                logText.AppendLine(@"Anrede:");
                logText.AppendLine(@"Vorname:");
                logText.AppendLine(@"Nachname:");
                logText.AppendLine(@"Strasse, Hausnummer:");
                logText.AppendLine(@"PLZ, Ort:");
                logText.AppendLine(@"Land:" + "\n");
                logText.AppendLine(@"EMail: " + mail);
                logText.AppendLine(@"Handy:");
                logText.AppendLine(@"Telefon:" + "\n");

                logText.AppendLine(@"Mit freundlichen Grüßen" + "\n");
                logText.AppendLine(name + "\n");

                m.SendMailPopup("info@vendor.example", "Bestellung - "+productname+" "+productversion+" -", logText.ToString());                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the attachment of the registration email.
        /// </summary>
        public static String MailAnhang
        {
            // Static, so one value is shared by all callers and keeps the body of the most recent
            // SendMailDataUnlock call until overwritten.
            get;
            set;
        }

        /// <summary>
        /// Returns false without building a mail when CheckUserDaten fails; otherwise sends an
        /// unlock request with the contact details, product serial and activation number, but not
        /// the unlock code or the country.
        /// </summary>
        public static bool SendMailDataUnlock(UserData data, string productname, string productversion)
        {
            if (!CheckUserDaten(data))
            {
                return false;
            }

            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var logText = new System.Text.StringBuilder();
            try
            {

                MAPI m = new MAPI();

                logText.AppendLine(@"Sehr geehrte Damen und Herren," + "\n");
                logText.AppendLine(@"Hiermit möchte ich das Produkt """ + productname + " " + productversion + @""" freischalten lassen." + "\n");
                logText.AppendLine(@"Mit freundlichen Grüßen" + "\n");

                logText.AppendLine(data.Firstname + " " + data.Lastname + "\n");
                // The company line is added only when a company is set, so private users get no
                // empty line there.
                if (!string.IsNullOrEmpty(data.Company))
                    logText.AppendLine(data.Company);
                logText.AppendLine(data.Street);
                logText.AppendLine(data.PostalCode + " " + data.City + "\n");
                logText.AppendLine("Tel.: " + data.Telephon);
                logText.AppendLine("Mail: " + data.Email + "\n");
                logText.AppendLine(@"Registrierungsdaten:" + "\n");
                logText.AppendLine("Produktseriennummer: " + data.Serial);
                logText.AppendLine("Aktivierungsnummer:  " + data.Activation);
                // MailAnhang is set before sending, so it holds this body even when SendMailPopup
                // then throws and false is returned.
                MailAnhang = logText.ToString();

                m.SendMailPopup("info@vendor.example", "GALVATRA Registrierung - "+productname+" "+productversion+" -", logText.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same validation gate as SendMailDataUnlock; the letter starts with an address
        /// block, company first when present, followed by the request text and the serial and
        /// activation numbers, and goes with the logo path to Print.PrintUserDoc, and any exception
        /// gives false.
        /// </summary>
        public static bool PrintData(UserData data, string productname, string productversion, string logoImagePath)
        {
            if (!CheckUserDaten(data))
            {
                return false;
            }
            try
            {
                var logText = new System.Text.StringBuilder();
                //Adresse
                if(!string.IsNullOrEmpty(data.Company))
                    logText.AppendLine(data.Company);
                logText.AppendLine(data.Firstname +" "+ data.Lastname);                                               
                logText.AppendLine(data.Street+"\n");
                logText.AppendLine(data.PostalCode+" "+data.City+"\n\n");
                
                //Kunde
                logText.AppendLine(@"Sehr geehrte Damen und Herren," + "\n");
                logText.AppendLine(@"Hiermit möchte ich das Produkt """ + productname + " " + productversion + @""" freischalten lassen." + "\n");
                logText.AppendLine(@"Mit freundlichen Grüßen" + "\n");

                logText.AppendLine(data.Firstname + " " + data.Lastname + "\n");
                logText.AppendLine("Tel.: " + data.Telephon);
                logText.AppendLine("Mail: " + data.Email + "\n\n");
                logText.AppendLine(@"Registrierungsdaten" + "\n");
                logText.AppendLine("Produktseriennummer: " + data.Serial);
                logText.AppendLine("Aktivierungsnummer:  " + data.Activation);

                Print p = new Print();
                p.PrintUserDoc(logText.ToString(), logoImagePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
