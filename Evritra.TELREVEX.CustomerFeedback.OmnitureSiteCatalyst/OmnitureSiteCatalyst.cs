using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Evritra.TELREVEX.CustomerFeedback.Manager;

namespace Evritra.TELREVEX.CustomerFeedback.OmnitureSiteCatalyst
{
    /// <summary>
    /// Forwards one event to a remote collector. The dictionary's pairs are posted as an XML
    /// document to the URL that the same dictionary carries.
    /// </summary>
    public class OmnitureSiteCatalyst : ICustomerFeedbackConsumer
    {      
        private const string REQUEST_METHOD = "POST";
        private const string REQUEST_CONTENT_TYPE = "text/xml; charset=utf-8";
        private const int REQUEST_TIMEOUT = 30000;
        private const string REQUEST_XML_ROOT = "request";
                
        private const string SERVER_URL_KEY = "serverUrl";

        public void Upload(Dictionary<string, string> eventData)
        {
            // Check the parameter requirements
            if (eventData == null)
                throw new ArgumentNullException("eventData");

            string serverUrl;

            // An event without a non-empty serverUrl is dropped without sending or throwing.
            if (eventData.TryGetValue(SERVER_URL_KEY, out serverUrl) && !string.IsNullOrEmpty(serverUrl))
            {
                // The URL entry is removed so it is not serialised into the XML. This changes the
                // caller's dictionary.
                eventData.Remove(SERVER_URL_KEY);

                string xml = XmlString.FromDictionary(eventData, REQUEST_XML_ROOT, false);
 
                // new Uri throws UriFormatException for a malformed serverUrl, and Upload does not
                // catch it.
                PostRequest(new Uri(serverUrl), xml);
            }
        }

        private static void PostRequest(Uri url, string xml)
        {
            if (null == url)
                throw new ArgumentNullException("url");

            if (String.IsNullOrEmpty(xml))
                throw new ArgumentNullException("xml", "Value cannot be null or an empty string");

            byte[] buffer = Encoding.UTF8.GetBytes(xml);
            
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // ContentLength is the UTF-8 byte count, not the string length, and must be set before
            // GetRequestStream.
            request.ContentLength = buffer.Length;
            request.Method = REQUEST_METHOD;
            request.ContentType = REQUEST_CONTENT_TYPE;
            // The timeout is in milliseconds, so 30000 is 30 seconds.
            request.Timeout = REQUEST_TIMEOUT;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            // The response is disposed unread to release the connection. A non-success status
            // makes GetResponse throw WebException.
            using (request.GetResponse())
            {
                // Just dispose it...
            }
        }
    }
}
