// Stands in for the company's web services: their SOAP 1.2 endpoint, answering as an ASMX service does.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;

namespace ObviLin.Server
{
    /// <summary>
    /// POST /epwebservices/{service}.asmx: the body's first element names the operation (in the
    /// service's namespace), its children are the parameters, bound by name to the parameters of
    /// the public method of that name in the service's class. The method's result is written as
    /// OpResponse/OpResult: a DataSet as schema plus diffgram, a List&lt;string&gt; as string
    /// children, null as no OpResult, anything else as its invariant text. A SoapFault (or any
    /// other exception) becomes a SOAP 1.2 fault.
    /// </summary>
    static class Soap
    {
        public const string ObviLinNamespace = "https://obvilin.com/epWebServices";
        public const string MainNamespace = "https://soap-host.example/epWebServices";

        private static readonly XNamespace soap12 = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private static readonly Dictionary<string, (Type Type, string Namespace)> services = new(StringComparer.OrdinalIgnoreCase)
        {
            { "master", (typeof(MasterService), ObviLinNamespace) },
            { "authentication", (typeof(AuthenticationService), ObviLinNamespace) },
            { "admin", (typeof(AdminService), ObviLinNamespace) },
            { "main", (typeof(MainService), MainNamespace) },
        };

        public static async Task Handle(HttpContext context, string service, Store store)
        {
            if (!services.TryGetValue(service, out var s))
            {
                context.Response.StatusCode = 404;
                return;
            }

            string opName = "";
            string ns = s.Namespace;
            try
            {
                XElement op;
                try
                {
                    var doc = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
                    op = doc.Root?.Element(soap12 + "Body")?.Elements().FirstOrDefault();
                }
                catch (XmlException e)
                {
                    throw new SoapFault("The request is not well-formed XML: " + e.Message, true);
                }
                if (op == null)
                    throw new SoapFault("The request has no SOAP 1.2 body.", true);

                opName = op.Name.LocalName;
                var method = s.Type.GetMethod(opName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (op.Name.NamespaceName != s.Namespace || method == null)
                    throw new SoapFault($"The operation {op.Name} is not recognized by {service}.asmx.", true);

                var args = method.GetParameters().Select(p => Bind(op.Elements().FirstOrDefault(e => e.Name.LocalName == p.Name), p.ParameterType, p.Name)).ToArray();
                object result;
                lock (store)
                {
                    var instance = Activator.CreateInstance(s.Type, store);
                    try
                    {
                        result = method.Invoke(instance, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
                await Write(context, 200, w => WriteResult(w, ns, opName, result));
            }
            catch (Exception e)
            {
                if (!(e is SoapFault))
                    Console.Error.WriteLine($"{service}.asmx {opName}: {e}");
                bool sender = e is SoapFault f && f.SenderFault;
                await Write(context, 500, w => WriteFault(w, sender, e.Message));
            }
        }

        private static object Bind(XElement e, Type type, string name)
        {
            if (e == null || (string)e.Attribute(xsi + "nil") == "true")
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            try
            {
                if (type == typeof(string))
                    return e.Value;
                if (type == typeof(bool))
                    return XmlConvert.ToBoolean(e.Value.Trim().ToLowerInvariant());
                if (type == typeof(DateTime))
                    return XmlConvert.ToDateTime(e.Value.Trim(), XmlDateTimeSerializationMode.RoundtripKind);
                if (type == typeof(List<string>))
                    return e.Elements().Select(i => i.Value).ToList();
                if (type == typeof(List<long>))
                    return e.Elements().Select(i => long.Parse(i.Value, CultureInfo.InvariantCulture)).ToList();
                return Convert.ChangeType(e.Value.Trim(), type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new SoapFault($"Parameter {name}: \"{e.Value}\" is not a valid {type.Name}.", true);
            }
        }

        private static async Task Write(HttpContext context, int status, Action<XmlWriter> body)
        {
            var buffer = new MemoryStream();
            using (var w = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartDocument();
                w.WriteStartElement("soap", "Envelope", soap12.NamespaceName);
                w.WriteAttributeString("xmlns", "xsi", null, xsi.NamespaceName);
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("soap", "Body", soap12.NamespaceName);
                body(w);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.ContentLength = buffer.Length;
            buffer.Position = 0;
            await buffer.CopyToAsync(context.Response.Body);
        }

        private static void WriteResult(XmlWriter w, string ns, string opName, object result)
        {
            w.WriteStartElement(opName + "Response", ns);
            if (result != null)
            {
                w.WriteStartElement(opName + "Result", ns);
                switch (result)
                {
                    case DataSet ds:
                        // Accepting changes before writing makes every row go out as unchanged in
                        // the diffgram; an ASMX service writes the DataSet as it stands, so its
                        // diffgram can carry modified rows with their before-images.
                        ds.AcceptChanges();
                        ((IXmlSerializable)ds).WriteXml(w);
                        break;
                    case string text:
                        w.WriteString(text);
                        break;
                    case IEnumerable<string> list:
                        foreach (var item in list)
                        {
                            if (item == null)
                            {
                                w.WriteStartElement("string", ns);
                                w.WriteAttributeString("nil", xsi.NamespaceName, "true");
                                w.WriteEndElement();
                            }
                            else
                                w.WriteElementString("string", ns, item);
                        }
                        break;
                    case bool b:
                        // This writes a bool result as "True" or "False"; an ASMX service
                        // serializes bool through XmlSerializer, which writes the lowercase "true"
                        // or "false".
                        w.WriteString(b ? "True" : "False");
                        break;
                    case IFormattable f:
                        w.WriteString(f.ToString(null, CultureInfo.InvariantCulture));
                        break;
                    default:
                        w.WriteString(result.ToString());
                        break;
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private static void WriteFault(XmlWriter w, bool sender, string reason)
        {
            w.WriteStartElement("soap", "Fault", soap12.NamespaceName);
            w.WriteStartElement("soap", "Code", soap12.NamespaceName);
            w.WriteElementString("soap", "Value", soap12.NamespaceName, sender ? "soap:Sender" : "soap:Receiver");
            w.WriteEndElement();
            w.WriteStartElement("soap", "Reason", soap12.NamespaceName);
            w.WriteStartElement("soap", "Text", soap12.NamespaceName);
            w.WriteAttributeString("xml", "lang", null, "en");
            w.WriteString(reason);
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteElementString("soap", "Detail", soap12.NamespaceName, "");
            w.WriteEndElement();
        }
    }
}
