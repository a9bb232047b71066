#region

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace LanveRex
{
    /// <summary>
    /// Klasse zu Ver- und Entschlüsseln der Reistrierungsdateien
    /// </summary>
    public class EncDec
    {
        #region Encryption/Decryption with RijndaelManagment (AES)

        
        /// <summary>
        /// Methode zum Verschlüsseln des übergebenen Textes
        /// </summary>
        /// <param name="clearData">
        /// Zu verschlüsselnder Text
        /// </param>
        /// <param name="Key">
        /// Schlüssel zum Verschlüsseln
        /// </param>
        /// <param name="IV">
        /// Vector
        /// </param>
        /// <returns>
        /// Verschlüsselten Text
        /// </returns>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream that is going to accept the encrypted bytes
            var ms = new MemoryStream();

            // Create a symmetric algorithm.
            var alg = Rijndael.Create();

            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream through which we are going to be pumping our data.
            var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

            // Write an array of bytes to the stream. The input to CryptoStream.Write
            // must be a byte array.
            cs.Write(clearData, 0, clearData.Length);

            cs.Close();

            // Get the encrypted array of bytes.
            return ms.ToArray();
        }


        /// <summary>
        /// Methode zum Verschlüsseln des übergebenen Textes
        /// </summary>
        /// <param name="clearText">
        /// Zu verschlüsselnder Text
        /// </param>
        /// <param name="Password">
        /// Passwort zum Verschlüsseln
        /// </param>
        /// <returns>
        /// Verschlüsselten Text
        /// </returns>
        public static string Encrypt(string clearText, string Password)
        {
            // First we need to turn the input string into a byte array
            var clearBytes = Encoding.Unicode.GetBytes(clearText);

            /* We are now going to create an instance of the 
            * Rijndael class.
            * So first a salt has to be created that will be used
            * while Encrypt.
            * Firstly we create an instance of PasswordDeriveBytes class and pass the
            * string to its constructor that is used as an argument while encrypting.
            */
            var pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });

            // Now get the key/IV and do the encryption using the function that accepts byte arrays.
            // Using PasswordDeriveBytes object we are first getting 32 bytes for the
            // Key (the default Rijndael key length is 256bit=32bytes) and then 16 bytes for
            // the IV. IV should always be the block size, which is by default 16 bytes (128 bit)
            return Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
        }


        /// <summary>
        /// Methode zum Verschlüsseln des übergebenen Textes
        /// </summary>
        /// <param name="clearData">
        /// Zu verschlüsselnder Text
        /// </param>
        /// <param name="Password">
        /// Passwort zum Verschlüsseln
        /// </param>
        /// <returns>
        /// Verschlüsselten Text
        /// </returns>
        public static byte[] Encrypt(byte[] clearData, string Password)
        {
            /* We are now going to create an instance of the 
             * Rijndael class.
             * So first a salt has to be created that will be used
             * while Encrypt.
             * Firstly we create an instance of PasswordDeriveBytes class and pass the
             * string to its constructor that is used as an argument while encrypting.
             */
            var pdb1 = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });

            // Now get the key/IV and do the encryption using the function 
            // that accepts byte arrays.
            // Using PasswordDeriveBytes object we are first getting 32 bytes for 
            // the Key (the default Rijndael key length is 256bit = 32bytes) and then 
            // 16 bytes for the IV. IV should always be the block size, which is by default 
            // 16 bytes (128 bit)
            return Encrypt(clearData, pdb1.GetBytes(32), pdb1.GetBytes(16));
        }


        /// <summary>
        /// Methode zum Verschlüsseln der übergebenen Datei
        /// </summary>
        /// <param name="fileIn">
        /// zu verschlüsselnde Datei
        /// </param>
        /// <param name="fileOut">
        /// Verschlüsselte Datei
        /// </param>
        /// <param name="Password">
        /// Passwort
        /// </param>
        public static void Encrypt(string fileIn, string fileOut, string Password)
        {
            // First we are going to open the file streams 
            var fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            var fsOut = new FileStream(fileOut, FileMode.OpenOrCreate, FileAccess.Write);

            // Then we are going to derive a Key and an IV from the Password and create an algorithm 
            var pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            var alg = Rijndael.Create();

            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);

            // Now create a crypto stream through which we are going to be pumping data. 
            var cs = new CryptoStream(fsOut, alg.CreateEncryptor(), CryptoStreamMode.Write);

            // Now will will initialize a buffer and will be processing the input file in chunks.
            // This is done to avoid reading the whole file (which can be huge) into memory. 
            var bufferLen = 4096;
            var buffer = new byte[bufferLen];
            int bytesRead;

            do
            {
                // read a chunk of data from the input file 
                bytesRead = fsIn.Read(buffer, 0, bufferLen);

                // encrypt it 
                cs.Write(buffer, 0, bytesRead);
            } while (bytesRead != 0);

            // close everything 
            cs.Close(); // this will also close the unrelying fsOut stream
            fsIn.Close();
        }


        /// <summary>
        /// Methode zum Entschlüsseln des übergebenen Textes
        /// </summary>
        /// <param name="cipherData">
        /// Zu entschlüsselnder Text
        /// </param>
        /// <param name="Key">
        /// Schlüssel zum Entschlüsseln
        /// </param>
        /// <param name="IV">
        /// Vector
        /// </param>
        /// <returns>
        /// Entschlüsselten Text
        /// </returns>
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream that is going to accept the decrypted bytes 
            var ms = new MemoryStream();

            // Create a symmetric algorithm.
            var alg = Rijndael.Create();

            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream through which we are going to be pumping our data.

            var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Write an array of bytes to the stream. The input to CryptoStream.Write 
            // must be a byte array.
            cs.Write(cipherData, 0, cipherData.Length);

            cs.Close();

            // Get the decrypted array of bytes.
            return ms.ToArray();
        }


        /// <summary>
        /// Methode zum Entschlüsseln des übergeben Textes
        /// </summary>
        /// <param name="cipherText">
        /// Zu entschlüsselnder Text
        /// </param>
        /// <param name="Password">
        /// Passwort
        /// </param>
        /// <returns>
        /// Enschlüsselten Text
        /// </returns>
        public static string Decrypt(string cipherText, string Password)
        {
            // First we need to turn the input string into a byte array.
            // We presume that Base64 encoding was used 
            var cipherBytes = Convert.FromBase64String(cipherText);

            // Then, we need to turn the password into Key and IV 
            // We are using salt to make it harder to guess our key
            // using a dictionary attack -
            // trying to guess a password by enumerating all possible words. 
            var pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });

            // Now get the key/IV and do the decryption using 
            // the function that accepts byte arrays.
            // Using PasswordDeriveBytes object we are first getting 32 
            // bytes for the Key (the default Rijndael key length is 256bit
            // = 32bytes) and then 16 bytes for the IV.
            // IV should always be the block size, which is by default
            // 16 bytes (128 bit)
            var decryptedData =
                Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));  // decrypt

            // Now we need to turn the resulting byte array into a string.
            return Encoding.Unicode.GetString(decryptedData);
        }


        /// <summary>
        /// Methode zum Entschlüsseln des übergebenen Textes
        /// </summary>
        /// <param name="cipherData">
        /// Zu entschlüsselnder Text
        /// </param>
        /// <param name="Password">
        /// Passwort
        /// </param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] cipherData, string Password)
        {
            var pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });

            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }


        /// <summary>
        /// Methode zum Entschlüssenln der übergebenen Datei
        /// </summary>
        /// <param name="fileIn">
        /// zu entschlüsselnde Datei
        /// </param>
        /// <param name="fileOut">
        /// entschlüsselte Datei
        /// </param>
        /// <param name="Password">
        /// Passwort
        /// </param>
        public static void Decrypt(string fileIn, string fileOut, string Password)
        {
            // First we are going to open the file streams
            var fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            var fsOut = new FileStream(fileOut, FileMode.OpenOrCreate, FileAccess.Write);

            // Then we are going to derive Key and IV and
            // create Rijndael encryption algorithm
            var pdb = new PasswordDeriveBytes(Password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            var alg = Rijndael.Create();

            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);

            // Now create a crypto stream through which we are going
            // to be feeding data.
            var cs = new CryptoStream(fsOut, alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Now will will initialize a buffer and will be processing
            // the input file in chunks.
            // This is done to avoid reading the whole file (which can 
            // be huge) into memory.
            var bufferLen = 4096;
            var buffer = new byte[bufferLen];
            int bytesRead;

            do
            {
                // read a chunk of data from the input file
                bytesRead = fsIn.Read(buffer, 0, bufferLen);

                // decrypt it 
                cs.Write(buffer, 0, bytesRead);
            } while (bytesRead != 0);

            // close everything 
            cs.Close(); // this will also close the unrelying fsOut stream 
            fsIn.Close();
        }        
        #endregion Encryption/Decryption with RijndaelManagment (AES)
    }
}
