/*
 * Manages a licence file that ties a product ID to a machine code, together with a trial period
 * tracked by an expiry date and a last-run date. All licence values live in static string fields
 * shared by the whole process: ReadLicence and the Create and Check methods fill them, and the
 * write helpers copy them into an XML file under Selvavio/NetExam/V3.0 that FileCryptor keeps
 * encrypted. A registration code is valid when md5Encrypt of "productId|machineCode" equals it;
 * md5Encrypt is actually Triple DES in ECB mode keyed by an MD5 hash, Base64-encoded. CheckLicence
 * is the runtime entry point: it reads the file, accepts a matching code and otherwise starts or
 * enforces the trial.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Data;
using Lorririx.API.Device;
using Lorririx.API;
namespace Lorririx.API.Security
{
    /// <summary>
    /// 软加密授权控制器
    /// </summary>
    public class SoftDog
    {
        //---------------------------------------------------------------
        //文本加解密密钥,不得更改。。。
        const string KEY_64 = "Selvavio";
        /// <summary>
        /// Each constant is 8 ASCII characters, giving the 8-byte key and IV that DES needs;
        /// md5Encrypt and md5Decrypt derive their key through TextDecode, so changing either
        /// constant changes every registration code.
        /// </summary>
        const string IV_64 = "Selvavio";


        #region 　登录算法

        /// <summary>
        /// 获取产品SN的key.
        /// </summary>
        /// <returns>注册密钥</returns>
        public static string ProdID
        {
            // These properties return the static fields as they stand, which is "" until
            // ReadLicence, a Create method or a successful CheckRegistCode sets them.
            get
            {
                return PRODUCTID;
            }
        }

        /// <summary>
        /// 获取注册的客户信息
        /// </summary>
        /// <returns>客户信息</returns>
        public static string Customer
        {
            get
            {
                return CUSTOMER;
            }
        }

        /// <summary>
        /// 获取设备MAC地址
        /// </summary>
        /// <returns>MAC地址</returns>
        public static string MacCode
        {
            get
            {
                return MACCODE;
            }
        }

        /// <summary>
        /// 获取区域代码
        /// </summary>
        /// <returns>区域代码</returns>
        public static string ZoneCode
        {
            get
            {
                return ZONECODE;
            }
        }

        /// <summary>
        /// 获取注册码
        /// </summary>
        /// <returns>注册码</returns>
        public static string RegCode
        {
            get
            {
                return REGISTCODE;
            }
        }
        /// <summary>
        /// 获取试用到期日期
        /// </summary>
        public static string SpairDay
        {
            get
            {
                // The value is the stored expiry date as a yyyy-MM-dd string, not a count of
                // remaining days.
                return EXPIREDAY;
            }
        }

        /// <summary>
        /// 授权检验
        /// </summary>
        /// <param name="licenceFile">授权文件</param>
        /// <returns>true:授权有效 false:授权无效</returns>
        public static bool CheckLicence(string licenceFile)
        {
            // rfault stays false unless a branch sets it; the empty catch turns every exception,
            // such as an unreadable file or an unparseable date, into false, and a missing file
            // also gives false without creating one.
            bool rfault = false;
            try
            {
                // ReadLicence overwrites MACCODE with the file's MacCode value when that value is
                // non-empty, so the comparison below uses the stored code if there is one and this
                // hardware code only otherwise.
                MACCODE = GetCpuId();
                FileInfo fregistry = new FileInfo(licenceFile);
                if (fregistry.Exists)
                {
                    ReadLicence(licenceFile);
                    // Example: with product "P1" and machine code "ABC" the file's RegistCode must
                    // equal md5Encrypt("P1|ABC") exactly, character for character.
                    if (md5Encrypt(PRODUCTID + "|" + MACCODE) == REGISTCODE)
                    {
                        rfault = true;
                    }
                    else
                    {
                        // The code is cleared only in memory; nothing in this branch writes
                        // RegistCode back to the file.
                        REGISTCODE = ""; //如果MAC代码被更改，则REGISTCODE会自动被清除，相当于产品过期作废


                        DateTime LastRunTime;
                        //检查是否试用过，没有试用过的则开始试用
                        if (EXPIREDAY == "")   //说明未试用
                        {
                            // First trial run on day D sets the expiry to D+90 and the last run to
                            // D and returns true; WriteSpairDate only fills the file's ExpireDay
                            // when it is still empty.
                            EXPIREDAY = DateTime.Now.AddDays(90).ToString("yyyy-MM-dd"); //试用90天
                            LASTRUNDAY = DateTime.Now.ToString("yyyy-MM-dd");
                            WriteSpairDate(licenceFile);
                            rfault = true; //试用事件
                        }
                        else
                        {
                            //获取上一次使用的时间
                            LastRunTime = LASTRUNDAY == "" ? DateTime.Now.Date : DateTime.Parse(LASTRUNDAY);
                            //当前日期小于上一次使用时间时 终止使用
                            if (DateTime.Now.Date.CompareTo(LastRunTime) < 0)
                            {
                                rfault = false; //系统日期被回调
                            }
                                //已超过试用到期时间
                            else if (DateTime.Now.Date.CompareTo(DateTime.Parse(EXPIREDAY)) > 0)
                            {
                                LASTRUNDAY = DateTime.Now.ToString("yyyy-MM-dd");
                                WriteLastRunDate(licenceFile);
                            }
                            else
                            {
                                //判断当前时间大于上一次使用的时间  或者 最后运行时间为空  则重写最后一次运行时间
                                if (DateTime.Now.Date.CompareTo(LastRunTime) > 0 || LASTRUNDAY == "")
                                {
                                    LASTRUNDAY = DateTime.Now.ToString("yyyy-MM-dd");
                                    WriteLastRunDate(licenceFile);
                                }
                                rfault = true;
                            }
                        }
                    }
                }
            }
            catch { }
            return rfault;

        }


        /// <summary>
        /// 软件注册
        /// </summary>
        /// <param name="licenceFile">授权文件</param>
        /// <param name="prodId">产品ID</param>
        /// <param name="macCode">MAC地址</param>
        /// <param name="regCode">注册码</param>
        /// <returns></returns>
        public static bool CheckRegistCode(string licenceFile, string prodId, string macCode, string regCode)
        {
            // On a match the three values are stored and persisted through SaveRegistInfo; on a
            // mismatch neither the fields nor the file change.
            if (md5Encrypt(prodId + "|" + macCode) == regCode)
            {
                PRODUCTID = prodId;
                REGISTCODE = regCode;
                MACCODE = macCode;
                SaveRegistInfo(licenceFile);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Same check as the overload above, but it only updates the static fields and never
        /// touches a file.
        /// </summary>
        public static bool CheckRegistCode(string prodId, string macCode, string regCode)
        {
            if (md5Encrypt(prodId + "|" + macCode) == regCode)
            {
                PRODUCTID = prodId;
                REGISTCODE = regCode;
                MACCODE = macCode;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 获取产品SN的注册码
        /// </summary>
        /// <param name="licenceId">产品SN</param>
        /// <param name="macCode">客户机器</param>
        /// <returns>产品注册码</returns>
        public static string GenRegistryCode(string licenceId, string macCode)
        {
            // Empty inputs give "" instead of a code; whitespace-only inputs are not caught here.
            if (licenceId == "" || macCode == "")
                return "";
            else
                return md5Encrypt(licenceId + "|" + macCode);
        }

        public static string GenExamRegistryCode(string licenceId, string macCode)
        {
            // No separator is inserted, so the result differs from GenRegistryCode for the same
            // inputs and will not pass CheckRegistCode; ("AB","C") and ("A","BC") also give the
            // same code.
            return md5Encrypt(licenceId + macCode);
        }

        /// <summary>
        /// 更新授权文件中的注册信息
        /// </summary>
        /// <param name="licenceFile">授权文件</param>
        public static void WriteRegistInfo(string licenceFile)
        {
            // Read-modify-write of the whole decrypted document: only ProductID, RegistCode and
            // MacCode elements whose key attribute matches get new values, and other elements are
            // kept as read; the fixed path must exist and matched children need key and value
            // attributes.
            FileCryptor cryptor = new FileCryptor();
            XmlDocument dest = cryptor.Read(licenceFile);

            foreach (XmlNode xn in dest["Selvavio"]["NetExam"]["V3.0"])
            {
                if (xn.Name == "ProductID")
                    if (xn.Attributes.GetNamedItem("key").Value == "ID")
                        xn.Attributes.GetNamedItem("value").Value = PRODUCTID;

                if (xn.Name == "RegistCode")
                    if (xn.Attributes.GetNamedItem("key").Value == "Code")
                        xn.Attributes.GetNamedItem("value").Value = REGISTCODE;
                if (xn.Name == "MacCode")
                    if (xn.Attributes.GetNamedItem("key").Value == "Code")
                        xn.Attributes.GetNamedItem("value").Value = MACCODE;
            }
            // The document is re-encrypted with a default FileCryptor, the same key and IV that
            // Read used.
            cryptor.Write(ref dest, licenceFile);
        }
        /// <summary>
        /// 创建一个空的授权 ,注册时用
        /// </summary>
        /// <param name="licenceFile">授权文件名</param>
        /// <param name="prodId">产品ID</param>
        /// <param name="expirDay">过期时间</param>
        public static void CreateEmptyLicence(string licenceFile, string prodId, string expirDay)
        {
            // Only these two fields are set; the others keep whatever values the statics already
            // hold and are written as such, and WriteLicence does nothing if the file exists.
            PRODUCTID = prodId;
            EXPIREDAY = expirDay;
            WriteLicence(licenceFile);
        }

        /// <summary>
        /// 创建授权 ,注册时用
        /// </summary>
        /// <param name="licenceFile">授权文件名</param>
        /// <param name="regCode">注册码</param>
        /// <param name="customer">客户</param>
        /// <param name="mac">mac地址</param>
        /// <param name="expirDay">过期时间</param>
        /// <param name="logoStr">LOGO</param>
        public static void CreateLicence(string licenceFile, string prodId, string regCode, string customer,
            string mac, string expirDay, string logoStr, string licenceType)
        {
            PRODUCTID = prodId;
            REGISTCODE = regCode;
            CUSTOMER = customer;
            MACCODE = mac;
            EXPIREDAY = expirDay;
            // The last run starts as today; ZONECODE is not set here and keeps its current value.
            LASTRUNDAY = System.DateTime.Now.ToString("yyyy-MM-dd");
            LOGO = logoStr;
            LICENCETYPE = licenceType;
            WriteLicence(licenceFile);
        }
        /// <summary>
        /// 读取授权文件
        /// </summary>
        /// <param name="licenceFile">授权文件</param>
        public static void ReadLicence(string licenceFile)
        {
            // Each field is overwritten only when a matching element with the expected key is
            // found, so absent elements leave earlier static values in place; LogoInfo is not read
            // back.
            FileCryptor cryptor = new FileCryptor();
            XmlDocument dest = cryptor.Read(licenceFile);


            foreach (XmlNode xn in dest["Selvavio"]["NetExam"]["V3.0"])
            {
                if (xn.Name == "Customer")
                {
                    if (xn.Attributes.GetNamedItem("key").Value == "Name")
                        CUSTOMER = xn.Attributes.GetNamedItem("value").Value;
                }
                if (xn.Name == "MacCode")
                {
                    if (xn.Attributes.GetNamedItem("key").Value == "Code")
                    {
                        string temp = xn.Attributes.GetNamedItem("value").Value;
                        // An empty stored MacCode keeps the value already in MACCODE, which
                        // CheckLicence has just set from GetCpuId.
                        if (temp != string.Empty)
                            MACCODE = temp;
                    }
                }
                if (xn.Name == "ProductID")
                {
                    if (xn.Attributes.GetNamedItem("key").Value == "ID")
                        PRODUCTID = xn.Attributes.GetNamedItem("value").Value;
                }
                if (xn.Name == "RegistCode")
                {
                    if (xn.Attributes.GetNamedItem("key").Value == "Code")
                        REGISTCODE = xn.Attributes.GetNamedItem("value").Value;
                }
                if (xn.Name == "ZoneCode")
                {
                    if (xn.Attributes.GetNamedItem("key").Value == "Code")
                        ZONECODE = xn.Attributes.GetNamedItem("value").Value;
                }
                if (xn.Name == "ExpireDay")
                {
                    if (xn.Attributes["key"].Value == "Date")
                        EXPIREDAY = xn.Attributes.GetNamedItem("value").Value;
                }
                if (xn.Name == "LastRunDay")
                {
                    if (xn.Attributes["key"].Value == "Date")
                        LASTRUNDAY = xn.Attributes.GetNamedItem("value").Value;
                }
                if (xn.Name == "LicenseType")
                {
                    if (xn.Attributes["key"].Value == "Type")
                        LICENCETYPE = xn.Attributes.GetNamedItem("value").Value;
                }
            }

        }

        #endregion

        #region 　辅助函数



        /// <summary>
        /// "" means unset: CheckLicence treats an empty EXPIREDAY as a trial not yet started and an
        /// empty LASTRUNDAY as no run recorded.
        /// </summary>
        private static string PRODUCTID = "";
        private static string CUSTOMER = "";
        private static string MACCODE = "";
        private static string REGISTCODE = "";
        private static string ZONECODE = "";
        private static string EXPIREDAY = "";
        private static string LASTRUNDAY = "";        //记录上一次运行时间
        private static string LOGO = "";
        private static string LICENCETYPE = "";
        #endregion

        #region 取得cpuId

        /// <summary>
        /// 取得机器cpuId
        /// </summary>
        /// <returns></returns>
        private static string GetCpuId()
        {
            try
            {
                // Returns the serial number of drive 0 from AtapiDevice.GetHddInfo, and
                // GetMacAddress when that serial is blank after trimming; a non-blank serial is
                // returned untrimmed.
                HardDiskInfo driveSerial = AtapiDevice.GetHddInfo(0);

                if (driveSerial.SerialNumber.ToString().Trim() == String.Empty)
                {
                    return AtapiDevice.GetMacAddress();
                }
                else
                {
                    return driveSerial.SerialNumber.ToString();
                }
            }
            catch
            {
                // If the drive lookup throws, the MAC address is used, and if that also throws a
                // fixed string is returned, so every machine where both lookups fail gets the same
                // code.
                try
                {
                    return AtapiDevice.GetMacAddress();
                }
                catch
                {
                    return "NS-Y06VRNZC";
                }
            }
        }
        #endregion

        #region 写文件

        /// <summary>
        /// 创建授权文件
        /// </summary>
        /// <param name="licenceFile">授权文件名</param>
        private static void WriteLicence(string licenceFile)
        {
            // The file is written only when missing: plaintext XML goes straight to the path, the
            // writer is closed so the file is complete and released, and Encrypto then encrypts it
            // in place; an existing file is left unchanged.
            FileCryptor cryptor = new FileCryptor();
            FileInfo f = new FileInfo(licenceFile);
            if (!f.Exists)
            {
                XmlTextWriter myXmlTextWriter = new XmlTextWriter(licenceFile, System.Text.Encoding.UTF8);
                myXmlTextWriter.Formatting = Formatting.Indented;

                myXmlTextWriter.WriteStartDocument();
                myXmlTextWriter.WriteStartElement("Selvavio");
                myXmlTextWriter.WriteStartElement("NetExam");
                // Element names and key attribute values here must match what ReadLicence,
                // WriteRegistInfo and WriteSpairDate look for.
                myXmlTextWriter.WriteStartElement("V3.0");
                myXmlTextWriter.WriteStartElement("Customer");
                myXmlTextWriter.WriteAttributeString("key", "Name");
                myXmlTextWriter.WriteAttributeString("value", CUSTOMER);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("ProductID");
                myXmlTextWriter.WriteAttributeString("key", "ID");
                myXmlTextWriter.WriteAttributeString("value", PRODUCTID);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("MacCode");
                myXmlTextWriter.WriteAttributeString("key", "Code");
                myXmlTextWriter.WriteAttributeString("value", MACCODE);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("RegistCode");
                myXmlTextWriter.WriteAttributeString("key", "Code");
                myXmlTextWriter.WriteAttributeString("value", REGISTCODE);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("ZoneCode");
                myXmlTextWriter.WriteAttributeString("key", "Code");
                myXmlTextWriter.WriteAttributeString("value", ZONECODE);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("ExpireDay");
                myXmlTextWriter.WriteAttributeString("key", "Date");
                myXmlTextWriter.WriteAttributeString("value", EXPIREDAY);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("LastRunDay");
                myXmlTextWriter.WriteAttributeString("key", "Date");
                myXmlTextWriter.WriteAttributeString("value", LASTRUNDAY);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("LogoInfo");
                myXmlTextWriter.WriteAttributeString("key", "logo");
                myXmlTextWriter.WriteAttributeString("value", LOGO);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteStartElement("LicenseType");
                myXmlTextWriter.WriteAttributeString("key", "Type");
                myXmlTextWriter.WriteAttributeString("value", LICENCETYPE);
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteEndElement();
                myXmlTextWriter.WriteEndDocument();
                myXmlTextWriter.Flush();
                myXmlTextWriter.Close();

                cryptor.Encrypto(f.FullName);
            }
        }
        /// <summary>
        /// 注册状态,保存注册结果,并更新授权文件
        /// </summary>
        /// <param name="licenceFile"></param>
        private static void SaveRegistInfo(string licenceFile)
        {
            // A new file receives every static field through WriteLicence; an existing file gets
            // only its three registration fields updated.
            if (!File.Exists(licenceFile))
            {
                WriteLicence(licenceFile);
            }
            else
            {
                WriteRegistInfo(licenceFile);
            }
        }

        /// <summary>
        /// 写入试用时间
        /// </summary>
        /// <param name="licenceFile"></param>
        private static void WriteSpairDate(string licenceFile)
        {
            // ExpireDay is written only when the file's value is empty, so a recorded trial is not
            // extended, while LastRunDay is always set to today; both dates are computed here
            // rather than taken from the static fields.
            FileCryptor cryptor = new FileCryptor();


            FileInfo f = new FileInfo(licenceFile);
            if (f.Exists)
            {
                XmlDocument dest = cryptor.Read(f.FullName);

                foreach (XmlNode xn in dest["Selvavio"]["NetExam"]["V3.0"])
                {
                    if (xn.Name == "ExpireDay")
                        if (xn.Attributes["key"].Value == "Date")
                            if (xn.Attributes.GetNamedItem("value").Value == "")
                            {
                                xn.Attributes.GetNamedItem("value").Value = DateTime.Now.AddDays(90).ToString("yyyy-MM-dd");
                            }
                    if (xn.Name == "LastRunDay")
                        if (xn.Attributes["key"].Value == "Date")
                        {
                            xn.Attributes.GetNamedItem("value").Value = DateTime.Now.ToString("yyyy-MM-dd");
                        }
                }
                cryptor.Write(ref dest, f.FullName);
            }
        }
        /// <summary>
        /// 写运行日期
        /// </summary>
        /// <param name="licenceFile"></param>
        private static void WriteLastRunDate(string licenceFile)
        {
            FileCryptor cryptor = new FileCryptor();


            FileInfo f = new FileInfo(licenceFile);
            if (f.Exists)
            {
                XmlDocument dest = cryptor.Read(f.FullName);
                // The XPath finds the first LastRunDay element anywhere in the document, unlike
                // the fixed-path loops, and ignores its key attribute; without such an element the
                // file is not rewritten.
                XmlNode xn = dest.SelectSingleNode(".//LastRunDay");
                if (xn != null)
                {
                    xn.Attributes.GetNamedItem("value").Value = DateTime.Now.ToString("yyyy-MM-dd");
                    cryptor.Write(ref dest, f.FullName);
                }
            }
        }
        #endregion

        #region 　MD5处理算法
        ///------------------------------------------------------
        /// 把明文转换为MD5代码
        /// strOriginal:明文
        /// 返回:MD5代码
        ///------------------------------------------------------
        private static string Md5Code(string strOriginal)
        {
            // Hashes the UTF-16 bytes of the text with MD5 and formats them as hex pairs joined by
            // hyphens, so a 16-byte hash gives a 47-character string.
            Byte[] temp = new System.Text.UnicodeEncoding().GetBytes(strOriginal);
            Byte[] temp1 = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(temp);
            return BitConverter.ToString(temp1);
        }


        /// <summary>
        /// 将字符串转换为 byte[]
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <returns></returns>
        private static byte[] getbyte(string str)
        {
            // Encoding.Default depends on the platform and code page, so non-ASCII text may give
            // different bytes on different systems.
            return System.Text.Encoding.Default.GetBytes(str);
        }

        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string md5Encrypt(string plainText)
        {
            // Blank or whitespace-only input gives "" instead of ciphertext.
            if (plainText.Trim() == "")
                return "";

            string encryptedString = null;
            // The key material is TextDecode of an embedded string; its MD5 hash, 16 bytes,
            // becomes a two-key Triple DES key below.
            byte[] key = getbyte(TextDecode("TMqj64RyFn7ws4PjjMXpCAt31fU/EaDlfiIpAWEo8DA="));

            try
            {
                // ASCII encoding turns every non-ASCII character into '?', so inputs differing
                // only in such characters encrypt the same.
                byte[] plainByte = ASCIIEncoding.ASCII.GetBytes(plainText);
                byte[] byteHash = null;
                MD5CryptoServiceProvider objMD5 = new MD5CryptoServiceProvider();
                byteHash = objMD5.ComputeHash(key);
                objMD5 = null;

                TripleDESCryptoServiceProvider objDESCrypto = new
                    TripleDESCryptoServiceProvider();
                objDESCrypto.Key = byteHash;
                // ECB uses no IV, so equal inputs always give equal output, which lets a code be
                // regenerated and compared; "P1|ABC" is 6 bytes, padded to one 8-byte block,
                // giving 12 Base64 characters.
                objDESCrypto.Mode = CipherMode.ECB;

                encryptedString = Convert.ToBase64String(objDESCrypto.CreateEncryptor().
                    TransformFinalBlock(plainByte, 0, plainByte.Length));
            }
            catch (Exception ex)
            {
                string EM = ex.Message;
                throw;
            }
            return
             encryptedString;
        }

        /// <summary>
        /// md5解密
        /// </summary>
        /// <param name="encryptedString"></param>
        /// <returns></returns>
        public static string md5Decrypt(string encryptedString)
        {
            // Reverses md5Encrypt: Base64-decode, same derived key, ECB decrypt, ASCII decode;
            // invalid Base64 or a wrong key makes the exception propagate.
            if (encryptedString.Trim() == "")
                return "";

            string decryptedString = null;
            byte[] byteBuffer = null;
            byte[] key = getbyte(TextDecode("TMqj64RyFn7ws4PjjMXpCAt31fU/EaDlfiIpAWEo8DA="));
            try
            {
                byteBuffer = Convert.FromBase64String(encryptedString);
                byte[] byteHash = null;
                MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();
                byteHash = objMD5CryptoService.ComputeHash(key);
                TripleDESCryptoServiceProvider objDESCrypto = new
                    TripleDESCryptoServiceProvider();
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = CipherMode.ECB;
                decryptedString = ASCIIEncoding.ASCII.GetString(objDESCrypto.CreateDecryptor().
                        TransformFinalBlock(byteBuffer, 0, byteBuffer.Length));
            }
            catch
            {
                throw;
            }
            return
             decryptedString;
        }

        /// <summary>
        /// md5加密解密
        /// </summary>
        /// <param name="encryptedString"></param>
        /// <param name="strkey">自定义密钥</param>
        /// <returns></returns>
        public static string md5Decrypt(string encryptedString, string strkey)
        {
            if (encryptedString.Trim() == "")
                return "";

            string decryptedString = null;
            byte[] byteBuffer = null;
            // The key is the MD5 hash of strkey's Encoding.Default bytes, so it must be the same
            // string used to encrypt.
            byte[] key = getbyte(strkey);
            try
            {
                byteBuffer = Convert.FromBase64String(encryptedString);
                byte[] byteHash = null;
                MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();
                byteHash = objMD5CryptoService.ComputeHash(key);
                TripleDESCryptoServiceProvider objDESCrypto = new
                    TripleDESCryptoServiceProvider();
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = CipherMode.ECB;
                decryptedString = ASCIIEncoding.ASCII.GetString(objDESCrypto.CreateDecryptor().
                        TransformFinalBlock(byteBuffer, 0, byteBuffer.Length));
            }
            catch
            {
                throw;
            }
            return
             decryptedString;
        }
        #endregion

        #region 　文本加解密
        /// <summary>
        /// 文字编码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string TextEncode(string data)
        {
            // DES in the default CBC mode with key and IV from the two constants; the StreamWriter
            // writes UTF-8 into the CryptoStream.
            byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(KEY_64);
            byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(IV_64);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            // Flushing the writer first pushes the buffered text into the CryptoStream, and
            // FlushFinalBlock then writes the padded last block; GetBuffer is cut to Length
            // because the buffer can be larger than the data.
            cst.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);

        }
        /// <summary>
        /// 文字解码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string TextDecode(string data)
        {
            byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(KEY_64);
            byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(IV_64);

            byte[] byEnc;
            try
            {
                // Invalid Base64 gives null instead of an exception, while errors during
                // decryption still propagate from ReadToEnd.
                byEnc = Convert.FromBase64String(data);
            }
            catch
            {
                return null;
            }

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(byEnc);
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cst);
            // ReadToEnd decrypts the whole input, and the reader's UTF-8 default matches the
            // encoding TextEncode writes.
            return sr.ReadToEnd();

        }

        #endregion
    }
    }
