/*
 * Records fix-pack install results in a local XML report and uploads that report to a server with
 * an HTTP POST. AddFPToResult appends one Node element per Result, building the
 * Result/AlririoLiveUpdate skeleton when the file is missing or cannot be loaded. It saves the
 * file and then calls SendReport. SendReport hashes the file, builds the signed User-Agent and
 * Alririo header strings, and passes them to PostResult, which starts an asynchronous request.
 * ReadCallback then writes the file as the body and deletes the local report when the server
 * answers 200 with ALURC set to 0. AddFPToResult and ReadCallback take the named mutex
 * ALU_FPRESULT around their work, and the static HttpWResponse holds the latest response between
 * callbacks.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using System.ComponentModel;
using Microsoft.Win32;
using System.Security.Principal;
using System.Threading;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Instance methods append to and send the report. The string builders, hashing and posting are
    /// static and share no state except HttpWResponse.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// The type of this message. 1 for this version.
        /// </summary>
        public const string szClientVersion = "1";

        /// <summary>
        /// WebResponse Reference.
        /// </summary>
        public static HttpWebResponse HttpWResponse;

        private BackgroundWorker BackgroundWorkerUploadReport = null;

        /// <summary>
        /// Appends one result to the local report and then tries to upload the whole file. A
        /// failure in one stage is logged and does not stop the next, so SendReport runs even when
        /// the append failed.
        /// </summary>
        public void AddFPToResult(Result oResult)
        {
            Log.t("LiveUpdater.Report::AddFPToResult()");
            //get mutex.
            bool createdNew = true;
            // Asking for initial ownership means a caller that creates the mutex already owns it.
            // When it already existed, createdNew is false and WaitOne blocks until the holder
            // releases it. The mutex is still held while SendReport starts the upload, so
            // ReadCallback, which waits on the same name on another thread, reads the file only
            // after the release below.
            Mutex WriteMutex = new Mutex(createdNew, "ALU_FPRESULT", out createdNew);
            if (createdNew == false)
                WriteMutex.WaitOne();

            XmlDocument oResultFile = new XmlDocument();
            bool bFileAvailable = true;
            try
            {
                // A missing file and a file that fails to load both lead to a freshly built
                // document. A report that cannot be loaded is therefore replaced, and its earlier
                // nodes are lost, once Save runs.
                if (File.Exists(UpdaterEnvironment.ReportLocalPath))
                {
                    //Read in the Xml file
                    oResultFile.Load(UpdaterEnvironment.ReportLocalPath);
                }
                else
                {
                    bFileAvailable = false;
                }

            }
            catch (Exception e)
            {
                Log.w("LiveUpdater.Report::AddFPToResult()", e);
                bFileAvailable = false;
            }

            // If building the skeleton throws, the document stays without
            // /Result/AlririoLiveUpdate. The append below then fails and this result is only
            // logged.
            if (bFileAvailable == false)
            {
                try
                {
                    //If the file does not exist (or)
                    //The file exists but is corrupt,
                    //make the file from scratch.
                    oResultFile = new XmlDocument();

                    XmlElement ele_Result = null;
                    XmlElement ele_AlririoLiveUpdate = null;

                    // Create the XML Document declaration 
                    XmlDeclaration xmldecl = oResultFile.CreateXmlDeclaration("1.0", "UTF-8", null);

                    //Create the root element of the document first
                    ele_Result = oResultFile.CreateElement("Result");

                    // Add the new node to the document.
                    oResultFile.InsertBefore(xmldecl, oResultFile.DocumentElement);

                    oResultFile.AppendChild(ele_Result);

                    // These attributes are written only when the file is created. A report that
                    // already exists keeps the SN, language, version and other values it was
                    // started with.
                    ele_AlririoLiveUpdate = oResultFile.CreateElement("AlririoLiveUpdate");
                    ele_AlririoLiveUpdate.SetAttribute("SN", UpdaterEnvironment.SN);
                    ele_AlririoLiveUpdate.SetAttribute("SIID", UpdaterEnvironment.SIID);
                    ele_AlririoLiveUpdate.SetAttribute("Lan", UpdaterEnvironment.Language);
                    ele_AlririoLiveUpdate.SetAttribute("ALUVer", UpdaterEnvironment.Version);
                    ele_AlririoLiveUpdate.SetAttribute("ResultVer", "2.0.1");
                    ele_AlririoLiveUpdate.SetAttribute("OSSku", UpdaterEnvironment.OS);
                    ele_AlririoLiveUpdate.SetAttribute("Model", UpdaterEnvironment.Model);
                    ele_AlririoLiveUpdate.SetAttribute("Brand", UpdaterEnvironment.ComputerBrand.NameString);
                    ele_Result.AppendChild(ele_AlririoLiveUpdate);
                }
                catch (Exception e)
                {
                    Log.d("LiveUpdater.Report::AddFPToResult()", e);
                }
            }

            try
            {

                // Each call adds exactly one Node. Nodes accumulate until ReadCallback deletes the
                // file after an accepted upload.
                XmlElement ele_Node = oResultFile.CreateElement("Node");

                //Create the attributes of this node.
                ele_Node.SetAttribute("OBJID", oResult.sObjId);
                ele_Node.SetAttribute("FixpackName", oResult.sFixpackName);
                ele_Node.SetAttribute("GUID", oResult.sGUID);
                ele_Node.SetAttribute("URL", oResult.sURL);
                ele_Node.SetAttribute("RETURNEDCODE", oResult.sReturnedCode);
                // The s format specifier writes the UTC time in the sortable yyyy-MM-ddTHH:mm:ss
                // pattern with no offset suffix.
                ele_Node.SetAttribute("DATE", String.Format("{0:s}", System.DateTime.Now.ToUniversalTime()));

                // An empty message adds no text child, so the Node element stays empty apart from
                // its attributes.
                if (oResult.sMessage != string.Empty)
                {
                    //Create the Text aspect as well.
                    XmlText ele_Message = oResultFile.CreateTextNode(oResult.sMessage);
                    ele_Node.AppendChild(ele_Message);
                }

                //Add the recently created Node to the target XML file.
                oResultFile.SelectSingleNode("/Result/AlririoLiveUpdate").AppendChild(ele_Node);

                // Save rewrites the whole file with every node collected so far, not just the new
                // one.
                oResultFile.Save(UpdaterEnvironment.ReportLocalPath);
            }
            catch (Exception e)
            {
                //This exception is negligible as well.
                Log.d("LiveUpdater.Report::AddFPToResult()", e);
            }

            //Once the new result is appended to the local result, call SendReport to do the actual sending.
            SendReport();
            //release the lock.
            WriteMutex.ReleaseMutex();
            // Release must come before Close. The thread that owns the mutex has to release it, or
            // the next waiter gets an abandoned-mutex exception.
            WriteMutex.Close();
        }

        /// <summary>
        /// This function uploads the Result XML file to the server via the post method.
        /// First the validation codes are generated and then the file is posted.
        /// </summary>
        public void SendReport()
        {
            // Returns silently when the network check fails or when the report file is missing or
            // zero length. Any other exception is only logged.
            Log.t("LiveUpdater.Report::SendReport()");
            try
            {
                if (NetWorkStatus.IsNetworkAvailable(0, false))
                {
                    FileInfo fileInfo = new FileInfo(UpdaterEnvironment.ReportLocalPath);
                    if (!fileInfo.Exists || fileInfo.Length == 0)
                        return;

                    string szXmlFileHash = string.Empty;
                    // The file text is hashed as ASCII. The 20-byte SHA1 digest becomes 40
                    // uppercase hex characters, two per byte, and that hex string is embedded in
                    // the Alririo header.
                    byte[] hash = GetStringSHA1HashCode(File.ReadAllText(UpdaterEnvironment.ReportLocalPath));
                    foreach (byte b in hash)
                    {
                        szXmlFileHash += String.Format("{0:X2}", b);
                    }

                    string szErrMsg = string.Empty;
                    string szUserAgent = BuildStr_UserAgent_V2(UpdaterEnvironment.Version);
                    BuildStr_Alririo_V2(szXmlFileHash, UpdaterEnvironment.SN, "1");
                    // RT 4 matches the RT header that PostResult sets on the request.
                    string szAlririo = BuildStr_Alririo_V2(szXmlFileHash, UpdaterEnvironment.SN, "4");
                    // PostResult returns as soon as the request has been started. Writing the
                    // body, reading the response and deleting the file happen later in
                    // ReadCallback.
                    PostResult(UpdaterEnvironment.WSRemotePath, szUserAgent, szAlririo, UpdaterEnvironment.SN, UpdaterEnvironment.ReportLocalPath, out szErrMsg);
                }
            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.Report::SendReport()", e);
            }
        }

        /// <summary>
        /// This function extracts the character at the specifed location on a string
        /// </summary>
        /// <param name="_src">Source string to extract.</param>
        /// <param name="_loc">Location of the character to extract.</param>
        /// <param name="_result">Output result</param>
        /// <returns></returns>
        public bool GetStrDigit(string _src, int _loc, out string _result)
        {
            // Returns one character as a string. For "abc", location 2 gives "c" and true, and
            // location 3 gives an empty string and false. A negative location passes the bound
            // test and makes Substring throw.
            Log.t("LiveUpdater.Report::GetStrDigit()");
            if (_loc + 1 > _src.Length)
            {
                //outof bound
                _result = string.Empty;

                return false;
            }

            _result = _src.Substring(_loc, 1);

            return true;
        }

        /// <summary>
        /// Builds the version, client type, eight random hex digits and a ten-hex-digit check value
        /// into one string. For version "1.2" the prefix becomes "ACC_1.2", and the result is
        /// "ACC_1.2_1", followed by the random digits and then the check value.
        /// </summary>
        public static string BuildStr_UserAgent_V2(string _szCurrentVersion)
        {
            Log.t("LiveUpdater.Report::BuildStr_UserAgent_V2()");

            // A version that already starts with ACC is used unchanged, so no second prefix is
            // added.
            if (!_szCurrentVersion.StartsWith("ACC"))
            {
                _szCurrentVersion = "ACC" + "_" + _szCurrentVersion;
            }

            // Each random value lies between 0 and 65534 and is printed as exactly four hex
            // digits, so szRan64 is always eight characters.
            int nMax = 0xFFFF;
            string szRan1 = String.Format("{0:X4}", GetSecureRandom(nMax));
            string szRan2 = String.Format("{0:X4}", GetSecureRandom(nMax));
            string szRan64 = szRan1 + szRan2;

            // The hashed text ends with "*ALU", but that suffix is not part of the returned
            // string. Only the first five digest bytes are kept.
            byte[] SHAdigest = Report.GetStringSHA1HashCode(_szCurrentVersion + "_" + Report.szClientVersion + szRan64 + "*ALU");

            string szVal0 = string.Empty;
            for (int i = 0; i < 5; i++)
            {
                szVal0 = szVal0 + String.Format("{0:X2}", SHAdigest[i]);
            }
            //First 5 bytes of the SHA1 hashcode of "<VER>_<ClientVersion><RanNumber>*ALU"

            return _szCurrentVersion + "_" + szClientVersion + szRan64 + szVal0;
        }

        /// <summary>
        /// Returns the client type, the 40-character file hash, seven random hex digits and a
        /// ten-digit check value. With a 40-character hash that totals 1 + 40 + 7 + 10 = 58
        /// characters.
        /// </summary>
        public static string BuildStr_Alririo_V2(string _szXmlFileHash, string _szSN, string _szRT)
        {
            Log.t("LiveUpdater.Report::BuildStr_Alririo_V2()");
            //RT=4 for Report
            int nMax = 0xFFFF;
            string szRan1 = String.Format("{0:X4}", GetSecureRandom(nMax));
            string szRan2 = String.Format("{0:X4}", GetSecureRandom(nMax));
            string szRan64 = szRan1 + szRan2;
            // Dropping the first character leaves seven of the eight random hex digits.
            szRan64 = szRan64.Substring(1);

            // SN and RT enter the hash but not the returned string. PostResult sends both as
            // separate headers.
            byte[] SHAdigest = Report.GetStringSHA1HashCode(szClientVersion + _szXmlFileHash + szRan64 + _szSN + _szRT);

            string szVal0 = string.Empty;

            for (int i = 0; i < 5; i++)
            {
                szVal0 = szVal0 + String.Format("{0:X2}", SHAdigest[i]);
            }

            return szClientVersion + _szXmlFileHash + szRan64 + szVal0;
        }

        /// <summary>
        /// Turns four random bytes into a UInt32 and takes the remainder, so the result is 0
        /// through nMax - 1. An nMax of 0 makes the modulo throw DivideByZeroException.
        /// </summary>
        private static int GetSecureRandom(int nMax)
        {
            byte[] buffer = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer);
            }
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)nMax);
        }

        /// <summary>
        /// This function computes and stores the SHA1 hash code of a given string.
        /// </summary>
        /// <param name="szInString">Input string to which SHA1 hash code needs to be computed.</param>
        /// <returns>SHA1 hash code of the string.</returns>
        public static byte[] GetStringSHA1HashCode(string szInString)
        {
            Log.t("LiveUpdater.Report::GetStringSHA1HashCode()");
            // ASCIIEncoding turns each non-ASCII character into '?', so strings that differ only
            // in such characters give the same digest.
            ASCIIEncoding AE = new ASCIIEncoding();
            byte[] InBuf = AE.GetBytes(szInString);
            HashAlgorithm HA = HashAlgorithm.Create("SHA1");
            byte[] SHAdigest = HA.ComputeHash(InBuf);

            return SHAdigest;
        }

        /// <summary>
        /// Reads DisplayVersion from the product's uninstall key and returns it trimmed, or an
        /// empty string.
        /// </summary>
        public static string GetVersionString()
        {
            Log.t("LiveUpdater.Report::GetVersionString()");

            string strKeyName64 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
            string strKeyName32 = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
            string szVer = string.Empty;
            try
            {
                RegistryKey regKey32 = Registry.LocalMachine.OpenSubKey(strKeyName32);
                RegistryKey regKey64 = Registry.LocalMachine.OpenSubKey(strKeyName64);
                // The WOW6432Node path is tried first. When neither key exists, regKey64 is null,
                // and the resulting exception is caught and yields an empty string.
                if (regKey32 != null)
                    szVer = regKey32.GetValue("DisplayVersion") as String;
                else
                    szVer = regKey64.GetValue("DisplayVersion") as String;
                regKey32?.Close();
                regKey64?.Close();
            }
            catch (Exception)
            {
                szVer = string.Empty;
            }
            // GetValue gives null when the value is absent, and "as String" gives null when it has
            // another type. Both return empty.
            if (szVer == null)
                return string.Empty;
            return szVer.Trim();
        }

        /// <summary>
        /// New SystemRequest which uses HttpWebRequest and HttpWebResponse. This way we can avoid using "Expect-100" and "Continue" parameters.
        /// </summary>
        public static void PostResult(string _szUrl, string _szUserAgent, string _szAlririo, string _szSN, string _szResultXmlPath, out string _szErrMsg)
        {
            // Starts the upload and returns without waiting. Errors raised before the request is
            // started, such as a malformed URL or an unreadable report, are logged and put into
            // _szErrMsg. Later failures in ReadCallback are only logged.
            Log.t("LiveUpdater.Report::PostResult()");

            _szErrMsg = string.Empty;

            try
            {
                Uri uri = new Uri(_szUrl);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

                PostRequestState oState = new PostRequestState();
                oState.request = request;
                oState.szFixpackResultFile = _szResultXmlPath;

                //Build the headers
                request.UserAgent = _szUserAgent;

                // These custom headers carry the signed Alririo string, the serial number and the
                // request type 4 alongside the body.
                request.Headers.Set("Alririo", _szAlririo);
                request.Headers.Set("SN", _szSN);
                request.Headers.Set("RT", "4");

                request.KeepAlive = true;

                request.Headers.Set("Pragma", "no-cache");

                // The 30-second timeout covers the synchronous GetResponse call that ReadCallback
                // makes.
                request.Timeout = 30000; //30 seconds timeout

                // Set the Method property of the request to POST.

                request.Method = "POST";

                // Make sure the report file can be read.
                FileStream fsFile = new FileStream(_szResultXmlPath, FileMode.Open, FileAccess.Read);
                // The content is read and thrown away. This only makes an unreadable report fail
                // here, before any request is started.
                StreamReader srReader = new StreamReader(fsFile);
                srReader.ReadToEnd();
                srReader.Close();
                fsFile.Close();

                request.ContentType = "application/xml";
                // The state object carries the request and the report path to ReadCallback, which
                // runs on a thread-pool thread.
                request.BeginGetRequestStream(
                            new AsyncCallback(ReadCallback),
                            oState
                            );

            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.Report::PostResult()", e);
                _szErrMsg = e.ToString();
            }
        }

        /// <summary>
        /// Completes the asynchronous POST. It writes the report as the body, waits for the
        /// response, and deletes the local report when the server accepts it. Every path after
        /// taking the mutex releases and closes it before returning.
        /// </summary>
        private static void ReadCallback(IAsyncResult asynchronousResult)
        {
            Log.t("LiveUpdater.Report::ReadCallback()");
            PostRequestState myRequestState = (PostRequestState)asynchronousResult.AsyncState;
            WebRequest request = myRequestState.request;
            Stream postStream;
            try
            {
                // If the request stream cannot be obtained, the method returns before taking the
                // mutex, and the report stays for a later send.
                postStream = request.EndGetRequestStream(asynchronousResult);
            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.Report::ReadCallback()", e);
                return;
            }
            bool createdNew = true;
            // Same named mutex as AddFPToResult, so the file is not read while a result is being
            // appended and saved.
            Mutex WriteMutex = new Mutex(createdNew, "ALU_FPRESULT", out createdNew);
            if (createdNew == false)
                WriteMutex.WaitOne();

            string szPostData;
            try
            {
                // Get the request blob ready.
                FileStream fsFile = new FileStream(myRequestState.szFixpackResultFile, FileMode.Open, FileAccess.Read);
                StreamReader srReader = new StreamReader(fsFile);
                szPostData = srReader.ReadToEnd();
                srReader.Close();
                fsFile.Close();
            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.Report::ReadCallback()", e);
                // An unreadable report is not fatal here. The literal text "no file" is posted as
                // the body instead.
                szPostData = "no file";
            }
            // Convert the string into an array of bytes.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] byteArray = encoding.GetBytes(szPostData);

            //Close previous HttpWebResponse
            if (HttpWResponse != null)
            {
                // If a response from an earlier upload is still held, it is closed and cleared,
                // and this upload ends without writing the body.
                HttpWResponse.Close();
                HttpWResponse = null;
                WriteMutex.ReleaseMutex();
                WriteMutex.Close();
                return;
            }

            // Write to the request stream.
            postStream.Write(byteArray, 0, byteArray.Length);
            // Closing the request stream finishes the body, and GetResponse can then complete the
            // request.
            postStream.Close();

            try
            {
                // The response is kept in the static field until the end of this method.
                HttpWResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (ProtocolViolationException e)
            {
                Log.d("LiveUpdater.Report::ReadCallback()", e);
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                WriteMutex.ReleaseMutex();
                WriteMutex.Close();
                return;
            }
            catch (NotSupportedException e)
            {
                Log.d("LiveUpdater.Report::ReadCallback()", e);
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                WriteMutex.ReleaseMutex();
                WriteMutex.Close();
                return;
            }
            catch (WebException e)
            {
                Log.d("LiveUpdater.Report::ReadCallback()", e);
                // A WebException also covers non-success status codes and timeouts. Its own
                // response, when present, is closed separately from HttpWResponse.
                e.Response?.Close();
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                WriteMutex.ReleaseMutex();
                WriteMutex.Close();
                return;
            }

            int nStatusCode = (int)HttpWResponse.StatusCode;
            if (nStatusCode == 200)
            {
                try
                {
                    // The file is deleted only for status 200 together with an ALURC header equal
                    // to "0". In every other case the report stays, and later results are appended
                    // to it and sent again.
                    if (HttpWResponse.Headers.Get("ALURC") != null && HttpWResponse.Headers["ALURC"] == "0")
                    {
                        File.Delete(myRequestState.szFixpackResultFile);
                    }
                }
                catch (Exception e)
                {
                    Log.d("LiveUpdater.Report::ReadCallback()", e);
                }

            }


            // Clearing the static field lets the next callback write its body instead of taking
            // the early-return branch above.
            if (HttpWResponse != null)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
            }

            WriteMutex.ReleaseMutex();
            WriteMutex.Close();
        }
    }//end class Report

    /// <summary>
    /// Holds one fix-pack outcome for AddFPToResult. The constructor takes GUID before FixpackName,
    /// which is a different order from the field declarations.
    /// </summary>
    public class Result
    {
        public string sObjId = string.Empty;
        public string sFixpackName = string.Empty;
        public string sGUID = string.Empty;
        public string sURL = string.Empty;
        public string sReturnedCode = string.Empty;
        public string sMessage = string.Empty;

        public Result(string ObjId, string GUID, string FixpackName, string URL, string ReturnCode, string Message)
        {
            sObjId = ObjId;
            sGUID = GUID;
            sFixpackName = FixpackName;
            sURL = URL;
            sReturnedCode = ReturnCode;
            sMessage = Message;
        }
    }

} //end namespace Alririo.CareCenter.LiveUpdate
