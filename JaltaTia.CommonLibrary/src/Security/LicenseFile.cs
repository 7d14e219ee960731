/*
 * Keeps a license as string key/value pairs and stores it as a signed file. Save writes the pairs
 * as XML, signs the SHA-1 hash of those exact bytes with an RSA private key, and writes the base64
 * signature and the base64 XML on two lines. Load reverses this and rejects any file whose
 * signature fails against the embedded PublicKey before it parses anything. The typed properties
 * share one dictionary and store numbers, flags and enums as integer strings. DoLicenseFileCheck
 * finds the file beside the application and has ValidateLicenseFile check it and publish it to
 * AppBase; otherwise it deletes the file and prompts for a new one.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using JaltaTia.CommonLibrary.GUI.Util;
using System.Reflection;
using System.Xml;
using JaltaTia.CommonLibrary.GUI.Forms;
using JaltaTia.CommonLibrary.GUI.Controls;


namespace JaltaTia.CommonLibrary.Security
{
    public class LicenseFile
    {
        #region public key and signing
        /// <summary>
        /// Public half of the signing key, in the XML form that FromXmlString reads; Load verifies
        /// every file against it, so only files signed with the matching private key load.
        /// </summary>
        public static readonly string PublicKey =
            "<RSAKeyValue><Modulus>6p7gSmyiG4/30rOauTFfma/pCc4q2NH1RsBLge8JDC4zjrSi3Id+k+qGjnnjYmu3P0eGmVAGMc2QrSBXHcymuzj8lmPR5af/mBrqv54vDxjDo5VZQuVFLF/D4tzz073p1NTbQDwT6CdRsyxtXEr6MTiSuFtPUx5UGRuEqvMdbtU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// The private string includes the private parameters and must be kept for
        /// GenerateSignature; the public string is the form that PublicKey holds.
        /// </summary>
        public static void GenerateKeyPair(out string publicKey, out string privateKey)
        {
            //Create a new key pair
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            //now take the serialized values
            privateKey = rsa.ToXmlString(true);
            publicKey = rsa.ToXmlString(false);
        }

        /// <summary>
        /// Produces a PKCS#1 signature over a hash that is already computed; the hash must come
        /// from GenerateHash because the formatter is told it is SHA-1.
        /// </summary>
        public static byte[] GenerateSignature(byte[] hash, string privateKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(privateKey);
            RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter(rsa);
            rsaFormatter.SetHashAlgorithm("SHA1");
            byte[] signedHashValue = rsaFormatter.CreateSignature(hash);
            return signedHashValue;
        }

        /// <summary>
        /// Returns false rather than throwing when the signature does not match the hash under this
        /// key.
        /// </summary>
        public static bool VerifySignature(byte[] hash, byte[] signature, string publicKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(publicKey);


            RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
            rsaDeformatter.SetHashAlgorithm("SHA1");
            return rsaDeformatter.VerifySignature(hash, signature);
        }

        /// <summary>
        /// SHA-1 digest of the raw bytes; Save and Load both hash the XML bytes exactly as they are
        /// stored, so any byte change breaks verification.
        /// </summary>
        public static byte[] GenerateHash(byte[] data)
        {
            SHA1Managed sha1 = new SHA1Managed();
            return sha1.ComputeHash(data);
        }

        #endregion

        #region Dictionary functions

        /// <summary>
        /// Backing store for every accessor below and the only content Save writes; keys become XML
        /// element names.
        /// </summary>
        private Dictionary<string, string> values =
            new Dictionary<string, string>();

        /// <summary>
        /// Overwrites an existing key, so the last value set wins.
        /// </summary>
        private void AddToDictionary(string key, string val)
        {
            if (values.ContainsKey(key))
                values[key] = val;
            else
                values.Add(key, val);
        }

        private void AddToDictionaryInt(string key, int val)
        {
            if (values.ContainsKey(key))
                values[key] = val.ToString();
            else
                values.Add(key, val.ToString());
        }

        /// <summary>
        /// A missing key reads as an empty string, so string properties never return null.
        /// </summary>
        private string GetFromDictionary(string key)
        {
            try
            {
                if (values.ContainsKey(key))
                    return values[key];
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Missing or non-numeric values read as 0, so a flag reads false and an enum reads as its
        /// 0 value.
        /// </summary>
        private int GetFromDictionaryInt(string key)
        {
            try
            {
                if (values.ContainsKey(key))
                    return int.Parse(values[key]);
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }

        #endregion

        #region License XML Accessors

        /// <summary>
        /// True for any stored number above 0, while IsTrial below needs exactly 1: a stored "2"
        /// makes this true and IsTrial false.
        /// </summary>
        public bool DontSendActivationEmail
        {
            get { return GetFromDictionaryInt("DontSendActivationEmail") > 0; }
            set { AddToDictionaryInt("DontSendActivationEmail", value ? 1 : 0); }
        }

        public string CustomerName
        {
            get { return GetFromDictionary("CustomerName"); }
            set { AddToDictionary("CustomerName", value); }
        }

        public string CustomerID
        {
            get { return GetFromDictionary("CustomerID"); }
            set { AddToDictionary("CustomerID", value); }
        }

        public string PurchaseID
        {
            get { return GetFromDictionary("PurchaseID"); }
            set { AddToDictionary("PurchaseID", value); }
        }

        public string PurchaseName
        {
            get { return GetFromDictionary("PurchaseName"); }
            set { AddToDictionary("PurchaseName", value); }
        }

        public string ApplicationVersion
        {
            get { return GetFromDictionary("ApplicationVersion"); }
            set { AddToDictionary("ApplicationVersion", value); }
        }

        public string ResellerID
        {
            get { return GetFromDictionary("ResellerID"); }
            set { AddToDictionary("ResellerID", value); }
        }

        public string ResellerName
        {
            get { return GetFromDictionary("ResellerName"); }
            set { AddToDictionary("ResellerName", value); }
        }

        public string ResellerWebsite
        {
            get { return GetFromDictionary("ResellerWebsite"); }
            set { AddToDictionary("ResellerWebsite", value); }
        }

        public string ResellerPhone
        {
            get { return GetFromDictionary("ResellerPhone"); }
            set { AddToDictionary("ResellerPhone", value); }
        }

        public string ResellerEmail
        {
            get { return GetFromDictionary("ResellerEmail"); }
            set { AddToDictionary("ResellerEmail", value); }
        }

        public string ResellerRegistrationEmail
        {
            get { return GetFromDictionary("ResellerRegistrationEmail"); }
            set { AddToDictionary("ResellerRegistrationEmail", value); }
        }

        /// <summary>
        /// Written and parsed with the current culture; when the key is missing, DateTime.Parse
        /// receives an empty string and throws FormatException.
        /// </summary>
        public DateTime DateOfPurchase
        {
            get { return DateTime.Parse(GetFromDictionary("DateOfPurchase")); }
            set { AddToDictionary("DateOfPurchase", value.ToString()); }
        }

        public ProductType ProductType
        {
            get { return (ProductType)GetFromDictionaryInt("ProductType"); }
            set { AddToDictionaryInt("ProductType", (int)value); }
        }

        public ProductVersionType ProductVersionType
        {
            get { return (ProductVersionType)GetFromDictionaryInt("ProductVersionType"); }
            set { AddToDictionaryInt("ProductVersionType", (int)value); }
        }

        public bool IsTrial
        {
            get { return GetFromDictionaryInt("IsTrial") == 1; }
            set { AddToDictionaryInt("IsTrial", value ? 1 : 0); }
        }

        public int NumberOfRuns
        {
            get { return GetFromDictionaryInt("NumberOfRuns"); }
            set { AddToDictionaryInt("NumberOfRuns", value); }
        }

        public int ItemsPerRun
        {
            get { return GetFromDictionaryInt("ItemsPerRun"); }
            set { AddToDictionaryInt("ItemsPerRun", value); }
        }

        /// <summary>
        /// Stored under the element name PKTCompressionTypes, not the property name, so files must
        /// use that key.
        /// </summary>
        public LicenseFileCompressionEnum PackITSuiteCompressionTypes
        {
            get { return (LicenseFileCompressionEnum)GetFromDictionaryInt("PKTCompressionTypes"); }
            set { AddToDictionaryInt("PKTCompressionTypes", (int)value); }
        }

        #endregion

        #region save and load

        //default license key file name
        public static readonly string LicenseFilename = "license.lic"; 

        private static bool CheckVersion(string sversion, Version version)
        {
            string[] sversionparts = sversion.Split('.');
            
            for(int i=0;i<sversionparts.Length;i++)
            {
                if (sversionparts[i] != "*")
                {
                    try
                    {
                        int iversionpart = int.Parse(sversionparts[i]);
                        switch (i)
                        {
                            case 0:
                                if (iversionpart != version.Major) return false;
                                break;
                            case 1:
                                if (iversionpart != version.Minor) return false;
                                break;
                            case 2:
                                if (iversionpart != version.Build) return false;
                                break;
                            // Parts after the fourth are still parsed, so they must be numbers,
                            // but they are compared with nothing.
                            case 3:
                                if (iversionpart != version.Revision) return false;
                                break;
                        }
                    }
                    catch { return false; }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Throws when the file fails Load, is for another product type, or has a version pattern
        /// that does not match; only after all three checks pass is it stored in
        /// AppBase.LicenseFile.
        /// </summary>
        public static void ValidateLicenseFile(string filename, Assembly assembly)
        {
            LicenseFile licenseFile = LicenseFile.Load(filename);

            if (AppBase.AppProductType != licenseFile.ProductType)
                throw new Exception("Invalid application type - License file is for " + 
                    CommonUtil.GetApplicationName(licenseFile.ProductType) + ", application is "+
                    CommonUtil.GetApplicationName(AppBase.AppProductType));
            if (!CheckVersion(licenseFile.ApplicationVersion, assembly.GetName().Version))
                throw new Exception("Invalid version: License file restricts to " + 
                    licenseFile.ApplicationVersion + ", application is " + 
                    assembly.GetName().Version.ToString(4));
            AppBase.LicenseFile = licenseFile;
            if (!AppBase.IsTrialVersion)
            {
                //send reg data
                RegData data = CommonUtil.GetRegistrationData();
                //on the first run the registration data is always sent again

                if (CommonUtil.IsFirstRun())
                {
                    data.blSent = false;
                }

                if (!data.blSent) //not sent
                {
                    //send
                    Dictionary<string, string> retvalue = new Dictionary<string, string>();

                    retvalue.Add("Type", CommonUtil.GetApplicationName() + " Full Activation");

                    retvalue.Add("CustomerID", AppBase.LicenseFile.CustomerID);
                    retvalue.Add("CustomerName", AppBase.LicenseFile.CustomerName);
                    retvalue.Add("PurchaseID", AppBase.LicenseFile.PurchaseID);
                    retvalue.Add("PurchaseName", AppBase.LicenseFile.PurchaseName);
                    retvalue.Add("Application", CommonUtil.GetApplicationName());
                    retvalue.Add("Application Type", AppBase.LicenseFile.ProductVersionType.ToString());
                    retvalue.Add("ResellerID", AppBase.LicenseFile.ResellerID.ToString());
                    retvalue.Add("ResellerName", AppBase.LicenseFile.ResellerName);
                    retvalue.Add("ResellerRegistrationEmail", AppBase.ResellerRegistrationEmail);
                    // The send completes through OnRegDataSent with the RegData as its state
                    // object.
                    CommonUtil.SendHTTPRequestToBeast(retvalue, new myBoolObjectDel(OnRegDataSent), data);
                }
            }
 
        }

        /// <summary>
        /// Stores the outcome as the sent flag, so a failed send leaves it false and the data is
        /// sent again on the next validation.
        /// </summary>
        static void OnRegDataSent(bool done, object state)
        {
            //the registration data has been sent, save in State
            RegData regdata = (RegData)state;
            regdata.blSent = done;
            CommonUtil.SetRegistrationData(regdata);
        }

        /// <summary>
        /// Returns true when a valid file is already present or the license form closes with OK,
        /// and false otherwise; with askForIt false no form is shown, so a missing or invalid file
        /// returns false.
        /// </summary>
        public static bool DoLicenseFileCheck(Assembly assembly, bool askForIt, 
            string helpFile, string helpFileLocation)
        {
            // ensure application version is set...
            AppBase.ApplicationVersion = assembly.GetName().Version;

            //do checks for licensing
            string runLocation = CommonUtil.GetApplicationPath();

            //if license file does NOT exist (or exists but isn't validated)
            string licenseFile = runLocation + LicenseFile.LicenseFilename;

            if (!File.Exists(licenseFile))
            {
                //license file not found
                if (askForIt)
                {
                    //ask for license file
                    LicenseFileForm licenseForm = new LicenseFileForm(assembly,helpFile,helpFileLocation);
                    // An OK result from the form counts as success; this method does not validate
                    // the file again afterwards.
                    if (licenseForm.ShowDialog() != DialogResult.OK)
                        return false;
                }
                else
                {
                    //for ICPSBatch Processing indicating error
                    return false;
                }
            }
            else
            {
                //license file found - but is it valid?
                try
                {
                    //1 - validate license file
                    ValidateLicenseFile(licenseFile, assembly);
                }
                catch (Exception exc)
                {
                    // The read-only flag is cleared first so that Delete can remove the file; a
                    // failed delete is ignored and the error is still logged.
                    try
                    {
                        CommonUtil.MakeNotReadOnly(licenseFile);
                        File.Delete(licenseFile);
                    }
                    catch { }
                    //license file not valid
                    CommonUtil.LogError(exc, "License file could not be validated");
                    if (askForIt)
                    {
                        //ask for license file
                        LicenseFileForm licenseForm = new LicenseFileForm(assembly, helpFile, helpFileLocation);
                        if (licenseForm.ShowDialog() != DialogResult.OK)
                            return false;
                    }
                    else
                    {
                        //for ICPSBatch Processing indicating error
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Element order follows the dictionary's enumeration order. CheckCharacters makes the
        /// writer throw on characters that XML does not allow, and StreamWriter replaces any
        /// existing file.
        /// </summary>
        public void Save(string filename, string privateKey)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CheckCharacters = true;
            settings.Indent = true;

            MemoryStream stream = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(stream, settings);

            writer.WriteStartElement("JaltaTiaLicenseFile");
            foreach (string k in values.Keys)
                writer.WriteElementString(k, values[k]);

            writer.WriteEndElement();
            // The writer must be closed before ToArray so that all the XML has been flushed into
            // the stream and is covered by the hash.
            writer.Close();

            byte[] data = stream.ToArray();
            byte[] hash = GenerateHash(data);
            byte[] signature = GenerateSignature(hash, privateKey);

            StreamWriter file = new StreamWriter(filename);
            file.WriteLine(Convert.ToBase64String(signature));
            file.WriteLine(Convert.ToBase64String(data));
            file.Close();
        }

        /// <summary>
        /// Expects the signature on the first line and the XML on the second, as Save writes them;
        /// a short or non-base64 file makes Convert.FromBase64String throw before verification.
        /// </summary>
        public static LicenseFile Load(string filename)
        {
            LicenseFile licFile = new LicenseFile();

            StreamReader file = new StreamReader(filename);
            byte[] signature = Convert.FromBase64String(file.ReadLine());
            byte[] data = Convert.FromBase64String(file.ReadLine());
            file.Close();

            byte[] hash = GenerateHash(data);
            if (!VerifySignature(hash, signature, PublicKey))
                throw new InvalidOperationException("Invalid license file");

            XmlTextReader reader = new XmlTextReader(new MemoryStream(data));
            // With no resolver, the reader does not fetch external resources named in the XML.
            reader.XmlResolver = null;

            string lastElement = string.Empty;
            // Each text node is stored under the element that opened most recently; an element
            // with no text, such as an empty one, adds no key, so its property reads as empty or
            // 0.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        lastElement = reader.Name;
                        break;
                    case XmlNodeType.EndElement:
                        lastElement = string.Empty;
                        break;
                    case XmlNodeType.Text:
                        // The first value for a repeated element is kept, unlike the setters,
                        // where the last value wins.
                        if (lastElement != string.Empty && !licFile.values.ContainsKey(lastElement))
                            licFile.values.Add(lastElement, reader.Value);
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }

            reader.Close();
            return licFile;
        }

        #endregion
    }
}
