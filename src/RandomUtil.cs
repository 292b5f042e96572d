/*
 * Builds a random ASCII string of num characters from a cryptographic generator, using 8
 * characters when num is zero or negative.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ElbeTix
{
    public class RandomUtil
    {
        public static String rand(int num)
        {
            if (num <= 0)
            {
                num = 8;
            }

            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            Byte[] randomBytes = new Byte[num];
            rng.GetBytes(randomBytes);
            rng.Dispose();
            Byte[] byteArray = new Byte[num];
            for (int i = 0; i < num; i++)
            {
                // Each byte is reduced modulo 79 and shifted by 48 into codes 48 to 126; for
                // example, 200 % 79 = 42, plus 48 gives 90, which is 'Z'.
                byteArray[i] = (Byte)(randomBytes[i] % (127 - 48) + 48);

            }

            return Encoding.ASCII.GetString(byteArray);
        }
    }
}
