/*
 * Runs one asynchronous HTTP request per call and reports the outcome through callbacks. The
 * static exec builds an instance holding the URL, optional body, parser and handlers. The private
 * exec then starts a timeout timer and either a POST, whose body is written in
 * GetRequestStreamCallback, or a GET; both paths end in GetResponseCallback. That callback reads
 * the whole body as text, passes it through data_proc if one is given, and calls succ_handler with
 * the result or error_handler with one of the ERR_ codes. Handlers are called from the
 * asynchronous callbacks, and nothing here moves them to the UI thread.
 */
using System;
using System.Windows;
using System.IO;
using System.Net;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Resources;

namespace ZALDATIA
{
    public class HttpConnection
    {
        /// <summary>
        /// These are the error codes passed to error_handler. DEFAULT_TIMEOUT is in seconds, since
        /// it feeds the seconds field of a TimeSpan.
        /// </summary>
        public const int ERR_TIMEOUT = 1;
        public const int ERR_NOT_200 = 2;
        public const int ERR_INVALID_DATA = 3;
        public const int DEFAULT_TIMEOUT = 60;

        private string url;
        private string content_type;
        private Object post_data;
        private Func<string, Dictionary<string, object>> data_proc;
        private Action<int> error_handler;
        private Action<Object> succ_handler;

        /// <summary>
        /// Keeps the raw body of the last 200 response, stored before data_proc runs.
        /// </summary>
        private string response_string;

        private int timeout;

        private HttpConnection(string url, string content_type, Object post_data, int timeout,
                                Func<string, Dictionary<string, object>> data_proc,
                                Action<int> error_handler, Action<Object> succ_handler)
        {
            this.url = url;
            this.content_type = content_type;
            this.post_data = post_data;
            this.data_proc = data_proc;
            this.error_handler = error_handler;
            this.succ_handler = succ_handler;
            // A zero or negative timeout falls back to the default, e.g. timeout 0 gives a 60
            // second timer.
            this.timeout = timeout > 0 ? timeout : DEFAULT_TIMEOUT;
        }

        private void exec()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // If the request is still running after timeout seconds, the timer aborts it. The
            // abort then shows up in the callbacks as an exception or as no response, and they map
            // that to an error code.
            var timer = new DispatcherTimer();
            timer.Tick += (s, args) =>
            {
                request.Abort();
                timer.Stop();
                timer = null;
            };

            timer.Interval = new TimeSpan(0, 0, timeout);
            timer.Start();

            // A non-null body makes this a POST with form-urlencoded content unless a type is
            // given; otherwise a GET goes straight to the response step.
            if (post_data != null)
            {
                request.Method = "POST";

                if (content_type == null)
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                }
                else
                {
                    request.ContentType = content_type;
                }

                request.BeginGetRequestStream(
                        new AsyncCallback(GetRequestStreamCallback),
                        request);
            }
            else
            {
                request.BeginGetResponse(
                            new AsyncCallback(GetResponseCallback),
                            request);
            }
        }

        /// <summary>
        /// Each call creates its own instance, so concurrent requests share none of these fields.
        /// </summary>
        public static void exec(string url, string content_type, Object post_data, int timeout,
                                Func<string, Dictionary<string, object>> data_proc,
                                Action<int> error_handler, Action<Object> succ_handler)
        {
            HttpConnection conn = new HttpConnection(url, content_type, post_data, timeout,
                                                    data_proc, error_handler, succ_handler);
            conn.exec();
        }

        //这个函数由异步请求触发，发送请求到服务器
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
            Stream postStream;
            try
            {
                postStream = request.EndGetRequestStream(asynchronousResult);
            }
            catch (Exception)
            {
                // A request that could not connect, or was aborted by the timer, before its body
                // was sent counts as a timeout, as in GetResponseCallback.
                if (error_handler != null)
                {
                    error_handler(ERR_TIMEOUT);
                }
                return;
            }

            byte[] data = null;

            // The body may be a string, converted by Utils.get_bytes, or a raw byte array; any
            // other type goes to Utils.app_die.
            if (post_data is string)
            {
                data = Utils.get_bytes(post_data as string);
            }
            else if (post_data == null)
            {
                data = new byte[0];
            }
            else if (post_data is byte[])
            {
                data = post_data as byte[];
            }
            else
            {
                Utils.app_die();
            }

            postStream.Write(data, 0, data.Length);
            postStream.Close();

            // The response is requested only after the body has been written and its stream
            // closed.
            request.BeginGetResponse(
                new AsyncCallback(GetResponseCallback),
                request);
        }

        //接收到服务器回应
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
            // A request with no response at all, as can happen after the timer's Abort, is
            // reported as a timeout rather than as a status error.
            if (!request.HaveResponse)
            {
                if (error_handler != null)
                {
                    error_handler(ERR_TIMEOUT);
                }
                return;
            }
            HttpWebResponse response;
            try
            {
                // HttpWebRequest throws here for failed connections and for error statuses, so
                // both arrive as ERR_NOT_200.
                response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
            }
            catch (Exception)
            {
                if (error_handler != null)
                {
                    error_handler(ERR_NOT_200);
                }
                return;
            }
            Utils.println(response.StatusCode);
            // A status that does not throw but is not 200, such as 204, is also rejected.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                response.Close();
                if (error_handler != null)
                {
                    error_handler(ERR_NOT_200);
                }
                return;
            }
            Stream streamResponse = response.GetResponseStream();

            StreamReader streamRead = new StreamReader(streamResponse);
            string responseString = streamRead.ReadToEnd();
            response_string = responseString;
            Object data;
            // Without data_proc the raw string is the result, so even an empty body counts as
            // success. With data_proc, a null return gives ERR_INVALID_DATA instead.
            if (data_proc != null)
            {
                data = data_proc(responseString);
            }
            else
            {
                data = responseString;
            }

            if (data == null)
            {
                if (error_handler != null)
                {
                    error_handler(ERR_INVALID_DATA);
                }
            }
            else if (succ_handler != null)
            {
                succ_handler(data);
            }

            // The streams and the response are closed only after the handlers have returned.
            streamResponse.Close();
            streamRead.Close();
            response.Close();
        }
    }
}
