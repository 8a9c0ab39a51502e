using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using SharedCode.Controller;

namespace SharedCode.WebService
{
    /// <summary>
    /// Base of the SOAP clients. Sends one SOAP 1.2 request per call, the way an ASMX service
    /// expects it, and turns the reply into a DataSet, a List&lt;string&gt; or the plain text of a
    /// simple value.
    /// </summary>
    abstract class SoapService
    {
        private static readonly XNamespace soap12 = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
        private static readonly HttpClient client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// The session token goes in as "Token", so no operation may add a parameter of that name.
        /// </summary>
        protected Dictionary<string, object> InitParameters(string userToken)
        {
            return new Dictionary<string, object>() { { "Token", userToken } };
        }

        protected Dictionary<string, object> InitParameters(string email, string password)
        {
            return new Dictionary<string, object>() { { "EmailAddress", email }, { "Password", password } };
        }

        /// <summary>
        /// timeout is in seconds; 0 means Constant.ConnectionTimeout. When saveErrorLog is true a
        /// failure is recorded with the request and reply text before it is rethrown. A timeout
        /// throws TimeoutException, a SOAP fault an exception carrying the fault text.
        /// </summary>
        protected async Task<object> SendSOAP12Request(string url, string wsNameSpace, Dictionary<string, object> fields, string methodName, int timeout = 0, bool saveErrorLog = false)
        {
            XNamespace ns = wsNameSpace;
            var method = new XElement(ns + methodName, fields.Select(f => ToElement(ns + f.Key, f.Value)));
            var envelope = new XElement(soap12 + "Envelope",
                new XAttribute(XNamespace.Xmlns + "xsi", xsi.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xsd", xsd.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "soap12", soap12.NamespaceName),
                new XElement(soap12 + "Body", method));
            string requestMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
            string responseMessage = null;

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : Constant.ConnectionTimeout)))
            {
                try
                {
                    var content = new StringContent(requestMessage, Encoding.UTF8, "application/soap+xml");
                    string action = wsNameSpace.EndsWith("/") ? wsNameSpace + methodName : wsNameSpace + "/" + methodName;
                    content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("action", "\"" + action + "\""));

                    // The reply is always handled later, never inside the caller's current work (the
                    // phone's HTTP handler answers on another thread, however fast the server is).
                    using (var response = await client.PostAsync(url, content, cts.Token).ConfigureAwait(ConfigureAwaitOptions.ForceYielding))
                    {
                        responseMessage = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
                        XDocument doc = null;
                        try
                        {
                            doc = XDocument.Parse(responseMessage);
                        }
                        catch (XmlException)
                        {
                            if (response.IsSuccessStatusCode)
                                throw;
                        }

                        var fault = doc?.Descendants().FirstOrDefault(e => e.Name.LocalName == "Fault");
                        if (fault != null)
                        {
                            var reason = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "Text" || e.Name.LocalName == "faultstring");
                            throw new Exception(reason?.Value ?? fault.Value);
                        }
                        if (!response.IsSuccessStatusCode)
                            throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}");

                        var result = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == methodName + "Result");
                        return ParseResult(result);
                    }
                }
                catch (OperationCanceledException ex) when (cts.IsCancellationRequested)
                {
                    var tex = new TimeoutException($"{methodName} timed out", ex);
                    if (saveErrorLog)
                        DbController.AddError(tex, url, requestMessage, responseMessage, methodName);
                    throw tex;
                }
                catch (Exception ex)
                {
                    if (saveErrorLog)
                        DbController.AddError(ex, url, requestMessage, responseMessage, methodName);
                    throw;
                }
            }
        }

        /// <summary>
        /// null becomes an xsi:nil element, lists become one child per item named after the item
        /// type (string, long ...), enums go by name, and other values in invariant XML form.
        /// </summary>
        private static XElement ToElement(XName name, object value)
        {
            if (value == null)
                return new XElement(name, new XAttribute(xsi + "nil", "true"));
            if (value is string s)
                return new XElement(name, s);
            if (value is IEnumerable list)
            {
                var items = list.Cast<object>().ToList();
                var itemType = value.GetType().IsArray ? value.GetType().GetElementType() : value.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
                return new XElement(name, items.Select(i => ToElement(name.Namespace + XmlTypeName(itemType), i)));
            }
            return new XElement(name, ToText(value));
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
                case double d: return XmlConvert.ToString(d);
                case float f: return XmlConvert.ToString(f);
                case Enum e: return e.ToString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static string XmlTypeName(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.String: return "string";
                case TypeCode.Int64: return "long";
                case TypeCode.Int32: return "int";
                case TypeCode.Boolean: return "boolean";
                case TypeCode.Decimal: return "decimal";
                case TypeCode.Double: return "double";
                case TypeCode.DateTime: return "dateTime";
                default: return t == typeof(object) ? "anyType" : t.Name;
            }
        }

        /// <summary>
        /// Missing or nil result = null; xs:schema (+ diffgram) = DataSet; other child elements =
        /// List&lt;string&gt; of their texts (ArrayOfString); otherwise the text as string.
        /// </summary>
        private static object ParseResult(XElement result)
        {
            if (result == null || (string)result.Attribute(xsi + "nil") == "true")
                return null;

            var schema = result.Elements().FirstOrDefault(e => e.Name.LocalName == "schema");
            if (schema != null)
            {
                var ds = new DataSet();
                using (var reader = schema.CreateReader())
                    ds.ReadXmlSchema(reader);
                var diffgram = result.Elements().FirstOrDefault(e => e.Name.LocalName == "diffgram");
                if (diffgram != null)
                {
                    using (var reader = diffgram.CreateReader())
                        ds.ReadXml(reader, XmlReadMode.DiffGram);
                }
                ds.AcceptChanges();
                return ds;
            }

            if (result.HasElements)
                return result.Elements().Select(e => e.Value).ToList();

            return result.Value;
        }
    }
}
