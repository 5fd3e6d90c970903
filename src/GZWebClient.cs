/*
 * Extends WebClient with a per-request timeout, a cookie container, UTF-8 as the string encoding
 * and retries of failed responses, and adds static helpers for a connectivity check and for
 * reading a URL as text. GetWebRequest applies Timeout to every request the base client creates.
 * GetWebResponse retries by recursing with a fresh request for the same address for as long as
 * Tries allows.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RalleRa
{
    /// <summary>
    /// 웹 통신
    /// </summary>
    public class GZWebClient : WebClient
    {
        public CookieContainer Cookies  { get; }
        /// <summary>
        /// Kept per instance and shared by all its calls: each failed response decrements it, and
        /// it goes back to 3 only when an attempt fails with it already at zero.
        /// </summary>
        public int Tries                { get; set; } = 3;  // 재시도 횟수
        public int Timeout              { get; set; }

        /// <summary>
        /// The default timeout is 30000 milliseconds.
        /// </summary>
        public GZWebClient() : this(30000)
        {
        }

        public GZWebClient(int timeOut)
        {
            Timeout     = timeOut;
            Cookies     = new CookieContainer();
            Encoding    = Encoding.UTF8;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest result   = base.GetWebRequest(address);
            // In milliseconds, applied to every request the client builds, including the retry
            // requests.
            result.Timeout      = Timeout;

            return result;
        }

        /// <summary>
        /// Each retry recurses with a new WebRequest for the same address, so Tries + 1 attempts
        /// are made in total.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                return base.GetWebResponse(request);
            }
            catch (WebException)
            {
                // Out of retries: the counter is restored to 3 for later calls, and the original
                // WebException is rethrown with its stack trace.
                if (Tries <= 0)
                {
                    Tries = 3;
                    throw;  // 재시도 하지 않음
                }

                // Decremented before recursing, so the nested call sees one fewer retry left.
                Tries--;

                // 재시도
                return GetWebResponse(GetWebRequest(request.RequestUri));
            }
        }

        /// <summary>
        /// 네트워크 연결 확인
        /// </summary>
        public static bool IsInternetConnected(Action<string> onFailed = null)
        {
            string url                  = "http://www.msftncsi.com/ncsi.txt";
            string detectIeTextValue    = "Microsoft NCSI";     // http://www.msftncsi.com/ncsi.txt
            string existResultHost      = "dns.msftncsi.com";   // http://dns.msftncsi.com/ 와 같은 값이 넘어올 경우 -> http:// 를 제외한 값만...
            string existResultIp        = "131.107.255.255";

            // Windows major version 10 and above uses a different probe URL and expected text.
            if (Environment.OSVersion.Version.Major >= 10) // 윈도우 10
            {
                url                 = "http://www.msftconnecttest.com/connecttest.txt";
                detectIeTextValue   = "Microsoft Connect Test"; 
            }

            try
            {
                using (var client   = new GZWebClient())
                {
                    string returnText   = client.DownloadString(url);
                    if (returnText != detectIeTextValue)
                    {
                        onFailed?.Invoke($"[IsInternetConnected] Not Find Host : {returnText} != {detectIeTextValue}");
                        return false;
                    }

                    var ipHostEntry = System.Net.Dns.GetHostEntry(existResultHost);
                    // Only the first resolved address is compared with the expected one.
                    if ( (ipHostEntry.AddressList.Length >= 0) && (ipHostEntry.AddressList[0].ToString() != existResultIp) )
                    {
                        onFailed?.Invoke($"[IsInternetConnected] Not Find Host : {existResultIp}");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                onFailed?.Invoke($"[IsInternetConnected][Exception] {ex}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the whole body with StreamReader, which detects the encoding and defaults to
        /// UTF-8, and hands the text to onCcomplete; any failure passes only the exception message
        /// to onFailed.
        /// </summary>
        private static void GetWebFileOpen(string address, Action<string> onCcomplete, Action<string> onFailed)
        {
            try
            {
                using (var DWC      = new GZWebClient())
                using (var stream   = DWC.OpenRead(address))
                using (var reader   = new System.IO.StreamReader(stream))
                {
                    onCcomplete?.Invoke(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                onFailed?.Invoke(ex.Message);
            }
        }
    }
}
