/*
 * Stores XML documents and DataSets as Rijndael-encrypted files, and encrypts or decrypts existing
 * files in place. Every operation builds a fresh encryptor or decryptor from the instance's key
 * and iv fields, so a file can only be read back by an instance whose SetKey/SetIV state matches
 * the one that wrote it. The two writers serialize into memory first and then push the whole
 * buffer through a CryptoStream into the target file. The two readers stream the file through a
 * decrypting CryptoStream straight into the XML parser. Any failure in these four XML methods is
 * replaced by a plain Exception with a fixed message.
 */
using System;
using System.Security;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Data;




namespace Lorririx.API
{
    /// <summary>
    /// 文件加密控制器
    /// </summary>
    public class FileCryptor
    {
        //The iv, known as the intitialization vector is a sort of salt for the beginning of the data to be
        //encrypted. Just like the key, you need this back for the decryption process. If you pass it incorrectly
        //you will recieve a garbled file after the decryption is complete.
        private byte[] key;
        /// <summary>
        /// iv is 16 bytes, matching Rijndael's default 128-bit block size; key starts at 32 bytes
        /// but SetKey replaces it with the bytes of a 16-character string.
        /// </summary>
        private byte[] iv;
        //Init the objects to be used in the encryption/decryption process
        private SymmetricAlgorithm symm;

        /// <summary>
        /// key and iv keep their initial contents until SetKey and SetIV are called, and both sides
        /// of a round trip must set them the same way.
        /// </summary>
        public FileCryptor()
        {
            symm = new RijndaelManaged();
            key = new byte[32];
            iv = new byte[16];
        }

        /// <summary>
        /// 加载加密的配置数据
        /// </summary>
        /// <param name="file">完整文件路径名</param>
        /// <returns>配置数据</returns>
        public XmlDocument Read(string file)
        {
            // The decrypting CryptoStream works lazily as the reader pulls bytes, so a wrong key,
            // IV or padding shows up as an exception inside Load and is turned into the generic
            // message.
            ICryptoTransform trans = symm.CreateDecryptor(key, iv);
            FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);

            XmlDocument resInfo = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the decrypted
            // document refers to.
            resInfo.XmlResolver = null;

            CryptoStream cstream = new CryptoStream(fileStream,
                            trans, CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cstream, Encoding.UTF8);
            //Read out the encrypted file from the stream
            try
            {
                resInfo.Load(reader);
            }
            catch
            {
                throw new Exception("文件损坏！");
            }
            finally
            {
                // Closing the reader also closes the CryptoStream and the file under it, so the
                // following Close is a second, harmless close.
                reader.Close();
                fileStream.Close();
            }
            return resInfo;
        }
        /// <summary>
        /// 加载加密的DataSet数据
        /// </summary>
        /// <param name="file">完整文件路径名</param>
        /// <returns>DataSet型数据</returns>
        public DataSet ReadXml(string file)
        {
            ICryptoTransform trans = symm.CreateDecryptor(key, iv);
            FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);

            DataSet resInfo = new DataSet();

            CryptoStream cstream = new CryptoStream(fileStream,
                            trans, CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cstream, Encoding.UTF8);
            //Read out the encrypted file from the stream
            try
            {
                // Auto mode lets the DataSet rebuild tables and column types from the inline
                // schema that WriteXml stores with XmlWriteMode.WriteSchema.
                resInfo.ReadXml(reader, XmlReadMode.Auto);
            }
            catch
            {
                throw new Exception("文件损坏！");
            }
            finally
            {
                reader.Close();
                fileStream.Close();
            }
            return resInfo;
        }

        /// <summary>
        /// 保存配置数据，并进行加密。
        /// </summary>
        /// <param name="Xdoc">配置数据</param>
        /// <param name="fileName">保存文件路径</param>
        public void Write(ref XmlDocument Xdoc, string fileName)
        {
            // FileMode.Create truncates an existing file as soon as it is opened, before the
            // document has been serialized.
            FileStream fileStream = File.Open(fileName, FileMode.Create, FileAccess.Write);
            MemoryStream tempStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(tempStream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            try
            {
                Xdoc.Save(writer);
                // The memory stream must be rewound, or ReadBytes would start at the end and
                // encrypt nothing.
                tempStream.Seek(0, SeekOrigin.Begin);
                ICryptoTransform trans = symm.CreateEncryptor(key, iv);
                CryptoStream cstream = new CryptoStream(fileStream,
                   trans, CryptoStreamMode.Write);
                BinaryReader reader = new BinaryReader(tempStream);

                // The whole plaintext is encrypted in one Write, so its length must fit the int
                // cast.
                cstream.Write(reader.ReadBytes((int)tempStream.Length), 0, (int)tempStream.Length);
                // FlushFinalBlock pads and writes the last partial block; without it the end of
                // the XML would be missing and decryption would fail on padding.
                cstream.FlushFinalBlock();
                cstream.Close();
            }
            catch
            {
                throw new Exception("写入失败！");
            }
            finally
            {
                tempStream.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// 保存DataSet数据，并进行加密。
        /// </summary>
        /// <param name="ds">DataSet数据</param>
        /// <param name="fileName">保存文件路径</param>
        public void WriteXml(DataSet ds, string fileName)
        {
            FileStream fileStream = File.Open(fileName, FileMode.Create, FileAccess.Write);
            MemoryStream tempStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(tempStream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            try
            {
                // WriteSchema embeds the schema ahead of the data so ReadXml can restore the same
                // structure.
                ds.WriteXml(writer, XmlWriteMode.WriteSchema);
                tempStream.Seek(0, SeekOrigin.Begin);
                ICryptoTransform trans = symm.CreateEncryptor(key, iv);
                CryptoStream cstream = new CryptoStream(fileStream,
                   trans, CryptoStreamMode.Write);
                BinaryReader reader = new BinaryReader(tempStream);

                cstream.Write(reader.ReadBytes((int)tempStream.Length), 0, (int)tempStream.Length);
                cstream.FlushFinalBlock();
                cstream.Close();
            }
            catch
            {
                throw new Exception("写入失败！");
            }
            finally
            {
                tempStream.Close();
                fileStream.Close();
            }
        }
        /// <summary>
        /// 文件加密
        /// </summary>
        /// <param name="file">完整文件路径</param>
        public void Encrypto(string file)
        {
            // Encrypto and Decrypto differ only in which factory they hand to CryptFile, so a file
            // must be decrypted with the same key and IV it was encrypted with.
            CryptFile(file, symm.CreateEncryptor);
        }

        /// <summary>
        /// 文件解密
        /// </summary>
        /// <param name="file">完整文件路径</param>
        public void Decrypto(string file)
        {
            CryptFile(file, symm.CreateDecryptor);
        }

        /// <summary>
        /// 用给定的加密或解密器改写文件
        /// </summary>
        /// <param name="file">完整文件路径</param>
        /// <param name="createTransform">symm.CreateEncryptor 或 symm.CreateDecryptor</param>
        private void CryptFile(string file, Func<byte[], byte[], ICryptoTransform> createTransform)
        {
            // GetTempFileName creates an empty file, which is why FileMode.Open succeeds on it;
            // the transformed bytes go there first so the source is only replaced after the
            // transform finishes.
            FileStream s1 = File.Open(file, FileMode.Open, FileAccess.Read);
            string tempFileName = Path.GetTempFileName();
            FileStream s2 = File.Open(tempFileName, FileMode.Open, FileAccess.Write);

            try
            {
                ICryptoTransform trans = createTransform(key, iv);
                CryptoStream cstream = new CryptoStream(s2,
                    trans, CryptoStreamMode.Write);
                BinaryReader reader = new BinaryReader(s1);

                // Decrypting a file that was not encrypted with this key and IV throws here or at
                // FlushFinalBlock, which sends control to the catch below.
                cstream.Write(reader.ReadBytes((int)s1.Length), 0, (int)s1.Length);
                cstream.FlushFinalBlock();
                cstream.Close();
            }
            catch
            {
                // On failure the temporary file is closed and deleted and the original exception
                // rethrown, so the source file is left as it was.
                s2.Close();
                File.Delete(tempFileName);
                throw;
            }
            finally
            {
                s1.Close();
                s2.Close();
            }
            // The source is deleted first because File.Move will not overwrite an existing
            // destination; both handles are already closed by the finally block.
            File.Delete(file);
            File.Move(tempFileName, file);
        }
        #region 密钥设置
        /// <summary>
        /// 设置IV
        /// </summary>
        /// <param name="s"></param>
        public void SetIV(string s)
        {
            // Only a 16-character string is accepted, and any other length sets iv to null rather
            // than keeping the old value; Encoding.Default may give more than 16 bytes for
            // characters outside a single-byte code page.
            if (s.Length != 16)
            {
                iv = null;
                return;
            }
            try
            {
                iv = System.Text.Encoding.Default.GetBytes(s);
            }
            catch (Exception)
            {
                iv = null;
            }
        }
        /// <summary>
        /// 设置key
        /// </summary>
        /// <param name="s"></param>
        public void SetKey(string s)
        {
            // Same rule as SetIV: 16 characters normally give 16 bytes, a 128-bit Rijndael key,
            // and a wrong length sets key to null.
            if (s.Length != 16)
            {
                key = null;
                return;
            }
            try
            {
                key = System.Text.Encoding.Default.GetBytes(s);
            }
            catch (Exception)
            {
                key = null;
            }
        }

        #endregion
    }
}
