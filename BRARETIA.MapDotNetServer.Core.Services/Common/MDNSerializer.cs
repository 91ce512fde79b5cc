using System.Security.Cryptography;
using System.Text;

namespace BRARETIA.MapDotNetServer.Common
{
    public static class MDNSerializer
    {
        /// <summary>
        /// A stable key of the text: the hex SHA-256 hash of its UTF-8 bytes (64 characters).
        /// </summary>
        public static string GetStringHashKey(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder key = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    key.Append(b.ToString("x2"));
                }
                return key.ToString();
            }
        }
    }
}
