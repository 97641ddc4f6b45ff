/*
 * Sends one tracking hit per Send call as an HTTP GET whose query string is built from fixed
 * parameters, the caller's event values and generated cookie fields. The static constructor picks,
 * once per process, a random host name and account id from each of four tables. Send copies the
 * pair that matches the plugin type into s_utmhn and s_utmac, and domainhash then reads s_utmhn to
 * derive the cookie prefix. The request is started asynchronously and RespCallback only ends it
 * and closes the response. Send therefore returns without waiting, and failures show up only in
 * the log.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Text;
using System.Timers;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.Management;
using Alririo.CareCenter.Plugin.ACCPlugin;
using LogDebug;
using System.Collections.Generic;
using System.Linq;
namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Each Send overwrites the instance fields s_utmhn, s_utmac, s_utmul and c_domain_hash before
    /// reading them back. The chosen server pairs are static and shared by all instances.
    /// </summary>
    public class Analytics
    {
        /// <summary>
        /// Host name for the current hit; it is null until Send assigns it, and domainhash reads
        /// it, so domainhash needs an earlier Send on the same instance.
        /// </summary>
        private string s_utmhn;

        // static business name
        private const string s_utmwv = "5.2.9";
        /// <summary>
        /// Starting value only; Send replaces it with the current culture name before building the
        /// URL.
        /// </summary>
        private string s_utmul = "zh-tw";
        /// <summary>
        /// Starting value only; Send replaces it with the result of domainhash() before building
        /// the cookies.
        /// </summary>
        private string c_domain_hash = "84097795";
        private const string s_utms = "1";
        /// <summary>
        /// Account id for the current hit, assigned together with s_utmhn in Send.
        /// </summary>
        private string s_utmac;

        // static url info
        private const string s_utmr = "0";
        private const string s_utmp = "/";

        /// <summary>
        /// A chosen name and id stay empty strings if their table is empty, and Send then writes an
        /// empty utmhn and utmac.
        /// </summary>
        private static string _ACCServerName = string.Empty;
        private static string _ACCServerID = string.Empty;
        /// <summary>
        /// Candidate host-to-account pairs; one entry per table is drawn when the type loads, so
        /// extra entries spread hits across processes, not across calls.
        /// </summary>
        private static Dictionary<string, string> ACCGAServer = new Dictionary<string, string>()
        {
            {"www.analytics-site1.example", "UA-XXXXXXXX-1"},
            {"www.analytics-site2.example", "UA-XXXXXXXX-1"},
            {"www.analytics-site3.example", "UA-XXXXXXXX-1"},
            {"www.analytics-site4.example", "UA-XXXXXXXX-1"},
            {"www.analytics-site5.example", "UA-XXXXXXXX-1"},

        };
        private static string _CheckupServerName = string.Empty;
        private static string _CheckupServerID = string.Empty;
        private static Dictionary<string, string> CheckupGAServer = new Dictionary<string, string>()
        {
            {"www.checkup-site1.example", "UA-XXXXXXXX-1"},
            {"www.checkup-site2.example", "UA-XXXXXXXX-1"},
            {"www.checkup-site3.example", "UA-XXXXXXXX-1"},
            {"www.checkup-site4.example", "UA-XXXXXXXX-1"},
            {"www.checkup-site5.example", "UA-XXXXXXXX-1"},

        };
        private static string _TuneupServerName = string.Empty;
        private static string _TuneupServerID = string.Empty;
        private static Dictionary<string, string> TuneupGAServer = new Dictionary<string, string>()
        {
            {"www.tuneup-site1.example", "UA-XXXXXXXX-1"},
            {"www.tuneup-site2.example", "UA-XXXXXXXX-1"},
            {"www.tuneup-site3.example", "UA-XXXXXXXX-1"},
            {"www.tuneup-site4.example", "UA-XXXXXXXX-1"},
            {"www.tuneup-site5.example", "UA-XXXXXXXX-1"},

        };
        private static string _UpdateServerName = string.Empty;
        private static string _UpdateServerID = string.Empty;
        private static Dictionary<string, string> UpdateGAServer = new Dictionary<string, string>()
        {
            {"www.update-site1.example", "UA-XXXXXXXX-1"},
            {"www.update-site2.example", "UA-XXXXXXXX-1"},
            {"www.update-site3.example", "UA-XXXXXXXX-1"},
            {"www.update-site4.example", "UA-XXXXXXXX-1"},
            {"www.update-site5.example", "UA-XXXXXXXX-1"},

        };
        /// <summary>
        /// Visit and source counts written into the __utma and __utmz cookie segments.
        /// </summary>
        private const int c_session = 1;
        private const int c_source = 1;

        private BackgroundWorker _pBackgroundWorker;

        /// <summary>
        /// Runs once, before the type is first used. A single Random seeded from a new Guid's hash
        /// serves all four draws. Next(Count) yields 0..Count-1, for example 0..4 for five entries,
        /// and ElementAt walks the dictionary's enumeration order to that index.
        /// </summary>
        static Analytics()
        {
            //Random choice GA srever site
            Random _pRandom = new Random(Guid.NewGuid().GetHashCode());

            int i_Num = 0;

            if (ACCGAServer.Count > 0)
            {
                i_Num = _pRandom.Next(ACCGAServer.Count);
                _ACCServerName = ACCGAServer.ElementAt(i_Num).Key;
                _ACCServerID = ACCGAServer.ElementAt(i_Num).Value;
            }
            if (CheckupGAServer.Count > 0)
            {
                i_Num = _pRandom.Next(CheckupGAServer.Count);
                _CheckupServerName = CheckupGAServer.ElementAt(i_Num).Key;
                _CheckupServerID = CheckupGAServer.ElementAt(i_Num).Value;
            }
            if (TuneupGAServer.Count > 0)
            {
                i_Num = _pRandom.Next(TuneupGAServer.Count);
                _TuneupServerName = TuneupGAServer.ElementAt(i_Num).Key;
                _TuneupServerID = TuneupGAServer.ElementAt(i_Num).Value;
            }
            if (UpdateGAServer.Count > 0)
            {
                i_Num = _pRandom.Next(UpdateGAServer.Count);
                _UpdateServerName = UpdateGAServer.ElementAt(i_Num).Key;
                _UpdateServerID = UpdateGAServer.ElementAt(i_Num).Value;
            }
        }

        /// <summary>
        /// Level_1_KeyName and Level_2_ValueName go into the event field under the same key,
        /// Level_3_UserDefineName goes into the __utmv cookie, and type selects the server pair.
        /// Exceptions inside the try blocks are logged as warnings and not rethrown.
        /// </summary>
        public void Send(string Level_1_KeyName,
            string Level_2_ValueName,string Level_3_UserDefineName, int key, PluginType type ,bool IsALU)
        {
            Log.t("ACCUtilities::Analytics:Send()");
            try
            {
                // check network status if no network, don't send google analytical messages
                if (NetWorkStatus.IsNetworkAvailable(0, false) == false )
                {
                    Log.d("ACCUtilities::Analytics:Send(): No network.");
                    return;
                }
                // Health check, tune-up and update each have their own pair; sysinfo, init and any
                // other type fall through to the ACC pair.
                switch (type)
                {
                    case PluginType.ACCHealthCheck:
                        s_utmhn = _CheckupServerName;
                        s_utmac = _CheckupServerID;
                        break;
                    case PluginType.ACCPerformanceTuneUp:
                        s_utmhn = _TuneupServerName;
                        s_utmac = _TuneupServerID;
                        break;
                    case PluginType.ACCUpdate:
                        s_utmhn = _UpdateServerName;
                        s_utmac = _UpdateServerID;
                        break;
                    case PluginType.ACCSysinfo:
                    case PluginType.ACCInit:
                    default:
                        s_utmhn = _ACCServerName;
                        s_utmac = _ACCServerID;
                        break;
                }
                DateTime dtime_utm = DateTime.UtcNow;
                // When the current UTC year and month are both within the fixed limits of this
                // test, the chosen pair is replaced by the test-site pair.
                if (dtime_utm.Year <= 2014 && DateTime.UtcNow.Month < 9)
                {
                    s_utmhn = "www.test-site.example";
                    s_utmac = "UA-XXXXXXXX-2";
                }

                StringBuilder url = new StringBuilder();
                url.Append("http://www.google-analytics.com/__utm.gif");
                StringBuilder cookies = new StringBuilder();

                // utm vareiable
                url.Append("?utmwv=" + s_utmwv);
                url.Append("&utms=" + s_utms);
                // utmn is a fresh random number from 0 to 1,999,999,999 for each hit, so two
                // otherwise identical hits still produce different URLs.
                Random rand = new Random(Guid.NewGuid().GetHashCode());
                url.Append("&utmn=" + rand.Next(0, 2000000000));
                url.Append("&utmhn=" + s_utmhn);

                // Two event slots share the key: key 3 with "Scan" and "Done" gives
                // 8(3!Scan)9(3!Done). The names are appended as given.
                url.Append("&utme=8(" + key + "!" + Level_1_KeyName + ")9(" + key + "!" + Level_2_ValueName + ")" );
                
                s_utmul = System.Globalization.CultureInfo.CurrentCulture.ToString();

                url.Append("&utmul=" + s_utmul);
                url.Append("&utmr=" + s_utmr);
                url.Append("&utmp=" + s_utmp);
                url.Append("&utmac=" + s_utmac);
                // This must come after the switch, because the hash is computed from the host
                // chosen there.
                c_domain_hash = domainhash();

                // create cookies infomation
                cookies.Append("&utmcc=__utma=" + c_domain_hash);
                // The __utma segments are the domain hash, a random visitor number, three
                // identical timestamps, then the session count.
                Random rand_cookie_random = new Random(Guid.NewGuid().GetHashCode());
                cookies.Append("." + rand_cookie_random.Next(0, 2000000000));
                System.IFormatProvider format = System.Globalization.CultureInfo.InvariantCulture;
                // The seconds since 1970 in UTC, the Unix time. The same value is used for first,
                // previous and current visit.
                DateTime start_initial_date = DateTime.ParseExact("19700101000000", "yyyyMMddHHmmss", format);
                DateTime timestamp_stop = DateTime.UtcNow;
                TimeSpan span_start = new TimeSpan(start_initial_date.Ticks);
                TimeSpan span_stop = new TimeSpan(timestamp_stop.Ticks);
                TimeSpan span_always = span_stop.Subtract(span_start).Duration();
                cookies.Append("." + (int)(span_always.TotalSeconds));
                cookies.Append("." + (int)(span_always.TotalSeconds));
                cookies.Append("." + (int)(span_always.TotalSeconds));

                cookies.Append("." + c_session);
                // __utmz carries the hash, the timestamp, the session and source counts, then
                // fixed direct-traffic campaign fields.
                cookies.Append(";+__utmz=" + c_domain_hash);
                cookies.Append("." + (int)(span_always.TotalSeconds));
                cookies.Append("." + c_session);
                cookies.Append("." + c_source);
                cookies.Append(".utmcsr=(direct)|utmccn=(direct)|utmcmd=(none)");
                // __utmv carries Level_3_UserDefineName after the hash, and ";&utmu=q~" closes the
                // cookie text.
                cookies.Append(";+__utmv=" + c_domain_hash);
                cookies.Append("." + Level_3_UserDefineName);
                cookies.Append(";&utmu=q~");

                // Formatting with no arguments leaves the text unchanged unless it contains a
                // brace. A brace, for example in Level_3_UserDefineName, makes string.Format throw
                // FormatException; the outer catch logs it and nothing is sent.
                url.Append(string.Format(cookies.ToString(), new object[] { }));

                try
                {
                    // The whole URL goes through string.Format again, so a brace in
                    // Level_1_KeyName or Level_2_ValueName throws here and is logged by the inner
                    // catch.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(url.ToString(), new object[] { }));

                    request.Timeout = 5 * 1000;
                    request.Method = "GET";
                    // Starts the request without blocking. The request object is passed as the
                    // async state so that RespCallback can end it.
                    request.BeginGetResponse(new AsyncCallback(RespCallback), request);
                }
                catch (Exception ex)
                {
                    Log.w("ACCUtilities::Analytics:Send()", ex);
                }
            }
            catch (Exception ex)
            {
                Log.w("ACCUtilities::Analytics:Send()", ex);
            }
            Log.t("ACCUtilities::Analytics:Send(): End.");
        }

        /// <summary>
        /// Runs as the completion callback of BeginGetResponse. EndGetResponse raises network
        /// failures and HTTP error statuses as exceptions, which are logged at debug level. The
        /// body is never read; the response is only closed in finally.
        /// </summary>
        private static void RespCallback(IAsyncResult asynchronousResult)
        {
            Log.t("ACCUtilities::Analytics:RespCallback()");
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {
                request = (HttpWebRequest)asynchronousResult.AsyncState;
                response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
            }
            catch(Exception e)
            {
                Log.d("ACCUtilities::Analytics:RespCallback()", e);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Walks the host name from its last character to its first and folds each byte into a
        /// 28-bit hash, returned as a decimal string. For the host "a" (byte 97): 0*64 + 97 +
        /// 97*16384 = 1589345; no bit of mask 0xfe00000 is set, so the result is "1589345".
        /// </summary>
        public string domainhash()
        {
            int nDomain;
            int iHash = 0;
            int hash_g = 0;

            for (int i = s_utmhn.Length - 1; i >= 0; i--)
            {
                nDomain = charCodeAt(i, s_utmhn);
                // Multiplication binds tighter than &, so this is (iHash * 64) masked to 28 bits,
                // plus the byte, plus the byte shifted left by 14.
                iHash = (iHash * (int)Math.Pow(2, 6) & 0xfffffff)
                    + nDomain + ((nDomain) * (int)Math.Pow(2, 14));
                hash_g = iHash & 0xfe00000;
                if (hash_g != 0)
                {
                    // Division binds tighter than ^, so iHash is XORed with the masked bits moved
                    // down 21 places, folding bits 21 to 27 back into the low bits.
                    iHash = iHash ^ hash_g / (int)Math.Pow(2, 21);
                }
            }

            return iHash.ToString();
        }

        /// <summary>
        /// Encodes the whole string to UTF-8 on every call and returns the byte at index n; an
        /// index past the byte array throws IndexOutOfRangeException.
        /// </summary>
        public byte charCodeAt(int n, string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            return bytes[n];
        }
    }
}
