/*
 * Downloads an HTTP response into a local file, either on the calling thread or on a new
 * background thread. callSimpleRequest does the work and records the response content type, an
 * error message and a success flag in fields; callAsyncRequest packs its arguments into a
 * DownloadParameters value and runs the same method on a new thread. A caller starts an async
 * request, polls getAsyncRunning until it turns false, then reads getSuccess, getErrorMessage and
 * getContentType.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;
using System.Text;

namespace privoNix
{
    /// <summary>
    /// Carries the arguments of callAsyncRequest, plus the helper that receives the results, to the
    /// thread, because Thread.Start passes only one object.
    /// </summary>
    internal struct DownloadParameters
    {
        public string bsURI;
        public string bsMethod;
        public string bsPostedContentType;
        public string bsDataToPost;
        public string bsDstFileName;
        public DownloadHelper downloadHelper;
    }
    internal class DownloadHelper
    {
        /// <summary>
        /// True from the moment callAsyncRequest is called until its thread has finished
        /// callSimpleRequest.
        /// </summary>
        public bool getAsyncRunning()
        {
            return m_AsyncRunning;
        }
        public bool getSuccess()
        {
            return m_Success;
        }
        /// <summary>
        /// A message from an earlier failed call stays here until another failure replaces it,
        /// because success does not clear it.
        /// </summary>
        public string getErrorMessage()
        {
            if (!String.IsNullOrEmpty(m_LastMessage))
            {
                return m_LastMessage;
            }
            return "";
        }
        public string getContentType()
        {
            if (!String.IsNullOrEmpty(m_ContentType))
            {
                return m_ContentType;
            }
            return "";
        }
        public bool callSimpleRequest(
            string bsURI,
            string bsMethod,
            string bsPostedContentType,
            string bsDataToPost,
            string bsDstFileName)
        {
            // Cleared first so that every early return below leaves the flag false.
            m_Success = false;

            // WebRequest.Create sits outside both try blocks, so an exception it throws reaches
            // the caller and sets no message.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(bsURI);

            try
            {
                if (!String.IsNullOrEmpty(bsMethod))
                {
                    // The method is compared case-insensitively; any other method, or an empty
                    // one, leaves the request at its default GET.
                    if (bsMethod.ToUpperInvariant() == "POST")
                    {
                        request.Method = "POST";
                        if (!String.IsNullOrEmpty(bsPostedContentType))
                        {
                            request.ContentType = bsPostedContentType;
                        }
                        // The body must be written and the stream closed before GetResponse, which
                        // sends the request.
                        Stream requestStream = request.GetRequestStream();
                        if (! String.IsNullOrEmpty(bsDataToPost))
                        {
                            StreamWriter writer = new StreamWriter(requestStream, Encoding.UTF8);
                            writer.Write(bsDataToPost);
                            writer.Flush();
                        }
                        requestStream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                m_LastMessage = e.Message;
                return false;
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // Stored before the body is copied, so the content type is kept even if writing
                // the file then fails.
                m_ContentType = response.ContentType;
                Stream stream = response.GetResponseStream();
                // FileMode.Create overwrites an existing file of that name.
                Stream stream2 = new FileStream(bsDstFileName, FileMode.Create);
                stream.CopyTo(stream2);
                stream2.Close();
                stream.Close();
                response.Close();
                m_Success = true;
                return true;
            }
            catch (Exception e)
            {
                m_LastMessage = e.Message;
                return false;
            }
        }
        public void callAsyncRequest(
            string bsURI,
            string bsMethod,
            string bsPostedContentType,
            string bsDataToPost,
            string bsDstFileName)
        {
            DownloadParameters downloadParameters;

            downloadParameters.bsURI = bsURI;
            downloadParameters.bsMethod = bsMethod;
            downloadParameters.bsPostedContentType = bsPostedContentType;
            downloadParameters.bsDataToPost = bsDataToPost;
            downloadParameters.bsDstFileName = bsDstFileName;
            downloadParameters.downloadHelper = this;

            // Set before the thread starts, so a poll made right after this call cannot see false
            // before the download begins.
            m_AsyncRunning = true;

            Thread thread = new Thread(ThreadProc);
            thread.Start(downloadParameters);
        }
        /// <summary>
        /// Static thread entry point; it reaches the instance through the helper carried in the
        /// parameters.
        /// </summary>
        static void ThreadProc(Object obj)
        {
            DownloadParameters downloadParameters = (DownloadParameters)obj;

            downloadParameters.downloadHelper.callSimpleRequest(
                downloadParameters.bsURI,
                downloadParameters.bsMethod,
                downloadParameters.bsPostedContentType,
                downloadParameters.bsDataToPost,
                downloadParameters.bsDstFileName);

            // Cleared only after callSimpleRequest has stored its results, so once this flag is
            // false the result fields are final.
            downloadParameters.downloadHelper.m_AsyncRunning = false;
        }
        private string m_ContentType;
        private string m_LastMessage;
        private bool m_Success;
        private bool m_AsyncRunning;
    }
}
