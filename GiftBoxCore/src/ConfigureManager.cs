/*
 * Stores per-user settings as an XML tree that is saved to disk as an AES-encrypted file. Each
 * setting lives in a section element named "<section>.<Source>" under a child element named
 * "Key<key>". Every public getter, setter and deleter first calls Reload, which recomputes the
 * file path, re-reads the file and decrypts it, so every call works on what is on disk rather than
 * on a long-lived cache. Setters and deleters then change the tree and call Save, which encrypts
 * the whole document and overwrites the file. Failures at any step are swallowed: reads return an
 * empty string, an empty dictionary or null, and writes leave the file as it was.
 */
using GiftBox.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace GiftBox.Core
{
    internal class ConfigureManager : SingletonBase<ConfigureManager>
    {
        /// <summary>
        /// Guards reloading and every read or change of the XML tree; Monitor locks are re-entrant,
        /// so Save can run while a setter already holds it.
        /// </summary>
        private object _configureLock;
        /// <summary>
        /// Set by Init; combines the hashed per-user folder with the file name
        /// "Config.&lt;Source&gt;.dat".
        /// </summary>
        private string _configFilePath;
        /// <summary>
        /// Save serializes this document, and _configRoot is its root element, named
        /// "GiftBox.&lt;Source&gt;" when freshly created.
        /// </summary>
        private XDocument _xDocConfigure;
        private XElement _configRoot;

        /// <summary>
        /// Suffix used in both section element names and the file name; it is "Store" until Init
        /// receives a non-empty value.
        /// </summary>
        internal string Source { get; private set; }

        private ConfigureManager()
        {
            // Nothing is loaded here; the first public call's Reload builds the path and reads the
            // file.
            Source = "Store";
            _configureLock = new object();
        }

        #region ## public function ##
        /// <summary>
        /// Trace: section "Update", key "Time", Source "Store" reads element "Update.Store" and
        /// then its child "KeyTime". If either is missing, the null dereference throws and is
        /// swallowed, so a missing key and an empty value both return string.Empty.
        /// </summary>
        public string GetConfig(string section, string key)
        {
            Reload(Source);

            string result = string.Empty;
            try
            {
                lock (_configureLock)
                {
                    result = _configRoot.Element(section + "." + Source).Element("Key" + key).Value;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Maps each child of the section to its text, keyed by the child name with its first three
        /// characters removed; for example, "KeyTime" holding "5" gives "Time" → "5".
        /// </summary>
        public Dictionary<string, string> GetConfig(string section)
        {
            Reload(Source);

            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                lock (_configureLock)
                {
                    var sectionNode = _configRoot.Element(section + "." + Source);
                    if (sectionNode != null)
                    {
                        foreach (XElement elem in sectionNode.Elements())
                        {
                            try
                            {
                                // Substring strips three characters whatever they are. A name
                                // shorter than three characters throws and only that child is
                                // skipped. If two children have the same name, Add throws and the
                                // first one wins.
                                result.Add(elem.Name.LocalName.Substring("Key".Length), elem.Value);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        //取得XML格式的設定，和上面的功能一樣。
        public XElement GetConfigXml(string section, string key)
        {
            // Returns the first child element of the key element, which is what SetConfigXml
            // stores. A plain-text value written by SetConfig has no child element and gives null,
            // as does a missing section or key.
            Reload(Source);

            XElement result = null;
            try
            {
                lock (_configureLock)
                {
                    result = _configRoot.Element(section + "." + Source).Element("Key" + key).Elements().FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        //取得XML格式的設定，和上面的功能一樣。
        public Dictionary<string, XElement> GetConfigXml(string section)
        {
            // Like the string overload, but maps each stripped key name to its first child
            // element, which is null for keys that hold only text.
            Reload(Source);

            Dictionary<string, XElement> result = new Dictionary<string, XElement>();
            try
            {
                lock (_configureLock)
                {
                    var sectionNode = _configRoot.Element(section + "." + Source);
                    if (sectionNode != null)
                    {
                        foreach (XElement elem in sectionNode.Elements())
                        {
                            try
                            {
                                result.Add(elem.Name.LocalName.Substring("Key".Length), elem.Elements().FirstOrDefault());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Creates the section and key elements if they are missing, then sets the text; the Value
        /// setter replaces any child elements the key held. A section or key that is not a valid
        /// XML name makes the XElement constructor throw, and because that is swallowed, nothing is
        /// saved.
        /// </summary>
        public void SetConfig(string section, string key, string value)
        {
            Reload(Source);

            lock (_configureLock)
            {
                try
                {
                    var s = _configRoot.Element(section + "." + Source);
                    if (s == null)
                    {
                        s = new XElement(section + "." + Source);
                        _configRoot.Add(s);
                    }

                    var k = s.Element("Key" + key);
                    if (k == null)
                    {
                        k = new XElement("Key" + key);
                        s.Add(k);
                    }

                    k.Value = value;
                    // The entire document is written on every change, not just the edited key.
                    Save();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// If the section or key is missing, the null dereference throws before Save, so the file
        /// is not rewritten.
        /// </summary>
        public void DeleteConfig(string section, string key)
        {
            Reload(Source);

            try
            {
                lock (_configureLock)
                {
                    _configRoot.Element(section + "." + Source).Element("Key" + key).Remove();
                    Save();
                }
            }
            catch (Exception)
            {
            }
        }

        //delete configure section
        public void DeleteConfig(string section)
        {
            // The file is rewritten only when the section actually exists.
            Reload(Source);

            try
            {
                lock (_configureLock)
                {
                    if (_configRoot.Element(section + "." + Source) != null)
                    {
                        _configRoot.Element(section + "." + Source).Remove();
                        Save();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //使用XmlElement來紀錄設定，可以紀錄任何格式的資料。
        public void SetConfigXml(string section, string key, XElement value)
        {
            // Any existing key element is emptied first, so it ends up holding exactly the one new
            // element that GetConfigXml's FirstOrDefault returns.
            Reload(Source);

            lock (_configureLock)
            {
                try
                {
                    var s = _configRoot.Element(section + "." + Source);
                    if (s == null)
                    {
                        s = new XElement(section + "." + Source);
                        _configRoot.Add(s);
                    }

                    var k = s.Element("Key" + key);
                    if (k == null)
                    {
                        k = new XElement("Key" + key);
                        s.Add(k);
                    }
                    else
                    {
                        // RemoveAll removes attributes as well as child nodes and text.
                        k.RemoveAll();
                    }
                    k.Add(value);
                    Save();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion


        #region ## internal function ##
        /// <summary>
        /// Stores a non-empty source, builds the per-user path, makes sure its folder exists, then
        /// loads the file. A null or empty source keeps the current Source.
        /// </summary>
        internal void Init(string source = null)
        {
            if (!string.IsNullOrEmpty(source))
                Source = source;

            // 目錄名由執行用戶名雜湊(SHA256後MD5)並轉成GUID，且轉成字串
            var sha256 = new SHA256CryptoServiceProvider();
            var md5 = System.Security.Cryptography.MD5.Create();

            // Encoding.Default depends on the system code page, so the same user name could hash
            // differently under another code page.
            var userNameBytes = Encoding.Default.GetBytes(Environment.UserName);
            var sha256userNameBytes = sha256.ComputeHash(userNameBytes);
            var md5userNameBytes = md5.ComputeHash(sha256userNameBytes);
            // MD5 yields exactly the 16 bytes the Guid constructor requires, and "N" formats them
            // as 32 hex digits without hyphens, giving each user name a fixed folder name.
            var userGuid = new Guid(md5userNameBytes);
            var userSecret = userGuid.ToString("N");

            // The folder parts are joined with +, which adds no separator, so any separators must
            // already be in CoreCommonDataPath.
            _configFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + GiftBoxCore.CoreCommonDataPath + userSecret,
                "Config." + Source + ".dat");

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(Path.GetDirectoryName(_configFilePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(_configFilePath));

            Load();
        }

        /// <summary>
        /// Runs Init under the lock so Source, the path and the tree are replaced together with
        /// respect to the other locked sections; every public method calls it first.
        /// </summary>
        internal void Reload(string source = null)
        {
            lock (_configureLock)
            {
                Init(source);
            }
        }
        #endregion


        #region ## helper function ##
        /// <summary>
        /// Replaces the tree only when the file exists and decrypts and parses successfully. A
        /// missing, empty or unreadable file leaves both the document and the root from the
        /// previous load in place.
        /// </summary>
        private void Load()
        {
            // Load从本地文件
            try
            {
                if (System.IO.File.Exists(_configFilePath))
                {
                    // 从文件中读取加密数据
                    var encryptedBytes = System.IO.File.ReadAllBytes(_configFilePath);
                    // 使用AES解密数据
                    var configContent = DecryptStringFromBytes_Aes(encryptedBytes);
                    // 将解密后的数据解析为XML
                    _xDocConfigure = XDocument.Parse(configContent);
                    _configRoot = _xDocConfigure.Root;
                }
            }
            catch (Exception)
            {
            }

            // A fresh empty root, for example "GiftBox.Store", is built only when no tree has been
            // loaded yet.
            if (_configRoot == null)
            {
                _xDocConfigure = new XDocument();
                _configRoot = new XElement("GiftBox." + Source);
                _xDocConfigure.Add(_configRoot);
            }
        }

        /// <summary>
        /// Write failures are swallowed. If an older file exists, the next Reload replaces the
        /// in-memory change with that file's content.
        /// </summary>
        private void Save()
        {
            // 保存到本地文件
            try
            {
                var encryptedBytes = EncryptStringToBytes_Aes(_xDocConfigure.ToString());
                File.WriteAllBytes(_configFilePath, encryptedBytes);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An empty string throws ArgumentNullException; Save never passes one, because a document
        /// with a root element always serializes to non-empty text.
        /// </summary>
        private byte[] EncryptStringToBytes_Aes(string plainText)
        {
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.IV = new byte[16];
                aesAlg.Key = new byte[32];

                byte[] iv = Encoding.UTF8.GetBytes(SingletonBase<GiftBoxCore>.Instance.GetComputerSerialNumber());
                if (iv.Length >= 16)
                {
                    Array.Copy(iv, aesAlg.IV, 16);
                }
                else
                {
                    for (int i = 0; i < 16; i++)
                    {
                        aesAlg.IV[i] = iv[i % iv.Length]; // 这样至少为IV提供了基础。
                    }
                }
                Array.Copy(aesAlg.IV, aesAlg.Key, 16);
                Array.Copy(aesAlg.IV, 0, aesAlg.Key, 15, 16);

                // The setup above must stay identical to the one in DecryptStringFromBytes_Aes, or
                // Load can no longer read what Save wrote.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // ToArray runs only after the writer and CryptoStream are disposed, because
                    // disposing flushes the final padded block into the memory stream.
                    encrypted = msEncrypt.ToArray();
                }
            }
            return encrypted;
        }

        /// <summary>
        /// An empty file throws ArgumentNullException. Bytes that do not decrypt with the same
        /// setup fail when the final padding is checked. Load catches both cases and keeps its
        /// previous tree.
        /// </summary>
        private string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            string plaintext = null;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.IV = new byte[16];
                aesAlg.Key = new byte[32];

                byte[] iv = Encoding.UTF8.GetBytes(SingletonBase<GiftBoxCore>.Instance.GetComputerSerialNumber());
                if (iv.Length >= 16)
                {
                    Array.Copy(iv, aesAlg.IV, 16);
                }
                else
                {
                    for (int i = 0; i < 16; i++)
                    {
                        aesAlg.IV[i] = iv[i % iv.Length]; // 这样至少为IV提供了基础。
                    }
                }
                Array.Copy(aesAlg.IV, aesAlg.Key, 16);
                Array.Copy(aesAlg.IV, 0, aesAlg.Key, 15, 16);

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // ReadToEnd returns the whole XML text, which Load then parses.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
            return plaintext;
        }
        #endregion
    }
}
