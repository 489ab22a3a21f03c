/*
 * Builds a device identifier string: the SHA-256 hash of Unity's device unique identifier in
 * UTF-8, written as 64 lowercase hex characters.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;


namespace Cyvibex.Utils
{
    public class SessionUtils
    {


        public static string DeviceHash
        {
            get
            {
                string str = SystemInfo.deviceUniqueIdentifier;
                byte[] salted = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(str));

                string saltedAndHashed = "";
                // Each byte gives two hex digits, e.g. 10 becomes "0a".
                for (var i = 0; i < salted.Length; i++)
                    saltedAndHashed += salted[i].ToString("x2");

                return saltedAndHashed;
            }
        }
    }
}
