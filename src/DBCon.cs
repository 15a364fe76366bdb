/*
 * Gives FpManager one shared connection to fp.db and moves the file between its plain and
 * encrypted forms. createCon decrypts in place and builds the connection object, QueryDb opens it
 * on first use and hands back a live reader, and EncryptDB rewrites the plain file encrypted.
 * QueryDb needs createCon first, since oleDbCon is null until then, and the plain file stays on
 * disk until EncryptDB runs.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace dnkp
{
    /// <summary>
    /// The one static connection to fp.db beside the program. Between calls the file is kept
    /// encrypted: createCon decrypts it, EncryptDB encrypts it again. An encrypted file starts
    /// with the mark below, then the AES IV, then the encrypted bytes.
    /// </summary>
    public class DBCon
    {
        public static OleDbConnection oleDbCon;

        private static readonly byte[] mark = Encoding.ASCII.GetBytes("DNKP-ENC");
        /// <summary>
        /// Hashing yields 32 bytes, so Aes runs with a 256-bit key, the same one in both
        /// directions.
        /// </summary>
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("dnkp fp.db"));

        //解密数据库并新建连接
        public static void createCon()
        {
            string file = FpManager.cpath + "fp.db";
            // A missing file reads as empty, fails the mark check and skips decryption, so only
            // Open fails later.
            byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            if (IsEncrypted(data))
            {
                Aes aes = Aes.Create();
                aes.Key = key;
                byte[] iv = new byte[16];
                // The mark is 8 bytes, so the IV is bytes 8–23 and the cipher text starts at byte
                // 24.
                Array.Copy(data, mark.Length, iv, 0, iv.Length);
                aes.IV = iv;
                int start = mark.Length + iv.Length;
                File.WriteAllBytes(file, aes.CreateDecryptor().TransformFinalBlock(data, start, data.Length - start));
            }
            // On a second call the file is already plain, so only a new connection object is
            // built.
            oleDbCon = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file);
        }

        //执行查询，连接未打开时先打开
        public static OleDbDataReader QueryDb(string sql)
        {
            try
            {
                // The connection stays open on return because the reader still reads through it.
                if (oleDbCon.State == ConnectionState.Closed)
                {
                    oleDbCon.Open();
                }
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = oleDbCon;
                cmd.CommandText = sql;
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw new MyException("查询数据库出错！", ex);
            }
        }

        //加密数据库
        public static void EncryptDB(string name)
        {
            string file = FpManager.cpath + name;
            if (!File.Exists(file))
            {
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            // An already marked file is left as it is, so a second call doesn't wrap it twice.
            if (IsEncrypted(data))
            {
                return;
            }
            Aes aes = Aes.Create();
            aes.Key = key;
            MemoryStream ms = new MemoryStream();
            ms.Write(mark, 0, mark.Length);
            // Aes.Create gives a fresh random IV each time; it is stored in clear so createCon can
            // read it back.
            ms.Write(aes.IV, 0, aes.IV.Length);
            byte[] body = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            ms.Write(body, 0, body.Length);
            File.WriteAllBytes(file, ms.ToArray());
        }

        //是否已加密
        private static bool IsEncrypted(byte[] data)
        {
            if (data.Length < mark.Length)
            {
                return false;
            }
            for (int i = 0; i < mark.Length; i++)
            {
                if (data[i] != mark[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
