/*
 * Static helpers for plain HttpWebRequest traffic: reading a page into a StringBuilder, pulling
 * quoted names out of page text, GET and POST requests that print to the console, a download to a
 * fixed file name, and a chunked POST upload of a local file. Each request method creates its own
 * request, blocks on GetResponse and moves data through fixed-size buffers.
 * ParseFileNamesFromWebPage works on page text such as GetHTTPContent collects, and records the
 * resulting count in the shared static totalFiles.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Specialized;

namespace RalleRa
{
    /// <summary>
    /// HTTP 통신
    /// </summary>
    public class HttpWebController
    {
        /// <summary>
        /// 요청 페이지의 결과. HTML 소스를 요청 시 이 함수를 사용하면 됨.
        /// </summary>
        /// <param name="urlString">url : http:// 포함. Protocol + host + path 또는 Protocol + host + path + querystring</param>
        /// <param name="webPageString">결과 HTML 소스</param>
        public static void GetHTTPContent(string urlString, StringBuilder webPageString)
        {
            // The response and stream are disposed when the method returns, freeing the connection.
            HttpWebRequest myRequest        = (HttpWebRequest)WebRequest.Create(urlString);
            using HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
            using Stream mystream           = myResponse.GetResponseStream();
            
            // The byte buffer and READBUFFER_SIZE below must match, since each read fills up to
            // READBUFFER_SIZE bytes of this array.
            byte[] dataBuffer               = new byte[8192];
            // One UTF-8 decoder for the whole body keeps a character split between reads whole.
            Decoder decoder                 = System.Text.Encoding.UTF8.GetDecoder();
            // GetMaxCharCount sizes the char buffer so that decoding one full 8192-byte read can
            // never overflow it.
            char[] charBuffer               = new char[System.Text.Encoding.UTF8.GetMaxCharCount(8192)];
            string sResponse                = null;

            int READBUFFER_SIZE             = 8192;

            int bytesRead                   = 0;
            do
            {
                bytesRead           = mystream.Read(dataBuffer, 0, READBUFFER_SIZE);
                if (bytesRead != 0)
                {
                    // GetChars returns the number of chars it wrote; the bytes of an incomplete
                    // trailing character stay in the decoder until the next read.
                    sResponse       = new string(charBuffer, 0, decoder.GetChars(dataBuffer, 0, bytesRead, charBuffer, 0));
                    webPageString.Append(sResponse);
                }

            } while (bytesRead > 0);
        }

        public static int totalFiles                = 0;
        /// <summary>
        /// The marker is searched for case-sensitively, and each name is the text after it up to
        /// the next double quote.
        /// </summary>
        public static string knownToken             = " NAME=\"";

        public static void ParseFileNamesFromWebPage(StringCollection fileNames, string webPageContent)
        {
            int tokenIndex = webPageContent.IndexOf(knownToken);
            webPageContent = webPageContent.Remove(0, tokenIndex + knownToken.Length);
            while ( (webPageContent.Length > 0) && (tokenIndex > 0) )
            {
                string item = webPageContent.Substring(0, webPageContent.IndexOf("\""));
                fileNames.Add(item);
                tokenIndex = webPageContent.IndexOf(knownToken);
                webPageContent = webPageContent.Remove(0, tokenIndex + knownToken.Length);
            }
            // totalFiles takes the collection's full count, including any names it held before
            // this call.
            totalFiles = fileNames.Count;
        }

        /// <summary>
        /// GET Api 전송 예제
        /// </summary>
        public static void HttpWebRequestGET(string url)
        {
            string result           = string.Empty;
            HttpWebRequest request  = (HttpWebRequest)WebRequest.Create(url);
            
            request.Method          = "GET";
            // 30000 milliseconds, for both GetResponse and the request stream.
            request.Timeout         = 30000; //30 seconds

            // Response Get
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) // Another Exception Class => System.Exception : Char Wait, System.Net.WebException : Http get error
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Console.WriteLine(response.StatusCode);
                result              = reader.ReadToEnd();
            }

            Console.WriteLine(result);
        }

        /// <summary>
        /// POST Api 전송 예제
        /// </summary>
        public static void HttpWebRequestPOST(string url)
        {
            // A fixed JSON sample body, sent as ASCII bytes.
            var postData            = "{ \"id\": \"101\", \"name\" : \"Alex\" }";
            HttpWebRequest request  = (HttpWebRequest)WebRequest.Create(url);

            request.Method          = "POST";
            request.ContentType     = "application/json";
            request.Timeout         = 30000; //30 seconds

            byte[] bytes            = System.Text.Encoding.ASCII.GetBytes(postData);
            // ContentLength must equal the byte count and be set before the request stream is
            // opened.
            request.ContentLength   = bytes.Length;

            // Closing the request stream completes the body before GetResponse sends for the
            // reply.
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }

            string result           = string.Empty;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                result = reader.ReadToEnd();
            }

            Console.WriteLine(result);
        }

        /// <summary>
        /// 파일 다운로드 예제
        /// </summary>
        public static void HttpWebRequestDownload(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            using (WebResponse response = request.GetResponse())
            {
                byte[] data = new byte[1024];
                int read = 0;

                using (Stream inStream = response.GetResponseStream())
                using (FileStream target = new FileStream("image.png", FileMode.Create)) // Save file to app path
                {
                    do
                    {
                        // The final read returns 0, and writing zero bytes leaves the file
                        // unchanged before the loop ends.
                        read = inStream.Read(data, 0, data.Length);
                        target.Write(data, 0, read);
                    }
                    while (read > 0);
                }
            }
        }

        /// <summary>
        /// Streams localPath in 1 KB blocks as a chunked POST body with no timeout, then fetches
        /// and closes the response. Exceptions from the request or response reach the caller.
        /// </summary>
        protected virtual void Transfer(string urlString, string localPath)
        {
            Stream sw                   = null;
            FileStream fs               = null;
            HttpWebRequest webrequest   = (HttpWebRequest)WebRequest.Create(urlString);

            webrequest.Method           = "POST";
            webrequest.Accept           = "*/*";
            webrequest.UserAgent        = "DLNADOC/1.50";
            // -1 is Timeout.Infinite: GetRequestStream and GetResponse wait without limit.
            webrequest.Timeout          = -1;
            webrequest.KeepAlive        = true;
            // Chunked transfer lets the body go out without knowing its length in advance, so no
            // ContentLength is set.
            webrequest.SendChunked      = true;

            // Opened before the try, so a failure here leaves no stream to close.
            sw                          = webrequest.GetRequestStream();
            try
            {
                // FileShare.Read lets other readers open the file while it is being sent.
                fs                      = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                int rSize               = 0;
                byte[] sendData         = new byte[1024];            

                while ((rSize = fs.Read(sendData, 0, sendData.Length)) > 0)
                {
                    sw.Write(sendData, 0, rSize);
                }
            }
            finally
            {
                // Streams are closed before the response is read, since the body must be finished
                // first; they are closed also when the loop throws.
                if (fs != null)
                {
                    try
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                    catch { }
                }

                if (sw != null)
                {
                    try
                    {
                        sw.Close();
                        sw.Dispose();
                    }
                    catch { }
                }
            }

            if (webrequest != null)
            {
                // The response is fetched to finish the request; an error from it reaches the
                // caller.
                webrequest.GetResponse().Close();
            }
        }
    }
}
