/*
 * STAND-IN do web service NFS-e CONAM / etransparência (aws_nfe.aspx): SOAP 1.1 sobre HTTP em
 * 127.0.0.1, com HttpListener, na forma que o cliente nfse_conamws.ws_nfe envia e lê.
 * As regras da prefeitura ficam em PrefeituraConam.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using nfse_conamws;

namespace stub_ws_nfe
{
    public class ServidorWsNfe : IDisposable
    {
        private const string NS = "NFe";
        private const string SOAP = "http://schemas.xmlsoap.org/soap/envelope/";

        private static readonly Dictionary<Type, XmlSerializer> serializadores = new Dictionary<Type, XmlSerializer>();

        private readonly HttpListener listener = new HttpListener();
        public readonly PrefeituraConam Prefeitura = new PrefeituraConam();
        public readonly string Url;

        public ServidorWsNfe(int porta)
        {
            Url = "http://127.0.0.1:" + porta + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener fechado
                }
                Responde(contexto);
            }
        }

        private void Responde(HttpListenerContext contexto)
        {
            string operacao = "?";
            byte[] corpo;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                XmlElement chamada = (XmlElement)envelope.SelectSingleNode("/*/*[local-name()='Body']/*");
                operacao = chamada.LocalName.Replace("ws_nfe.", "");
                XmlNode parametro = chamada.SelectSingleNode("*");

                object saida;
                switch (operacao)
                {
                    case "PROCESSARPS":
                        saida = Prefeitura.ProcessaRps((Sdt_ProcessarpsIn)Le(parametro, typeof(Sdt_ProcessarpsIn), "Sdt_processarpsin"));
                        corpo = Envelope(operacao, saida, "Sdt_processarpsout");
                        break;
                    case "CONSULTANOTASPROTOCOLO":
                        saida = Prefeitura.ConsultaNotasProtocolo((SDT_ConsultaProtocoloIn)Le(parametro, typeof(SDT_ConsultaProtocoloIn), "Sdt_consultanotasprotocoloin"));
                        corpo = Envelope(operacao, saida, "Sdt_consultanotasprotocoloout");
                        break;
                    case "CANCELANOTAELETRONICA":
                        saida = Prefeitura.CancelaNota((Sdt_CancelaNFE)Le(parametro, typeof(Sdt_CancelaNFE), "Sdt_cancelanfe"));
                        corpo = Envelope(operacao, saida, "Sdt_retornocancelanfe");
                        break;
                    default:
                        throw new NotSupportedException("Operacao " + operacao + " nao atendida pelo stand-in");
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + operacao + " -> Retorno " + saida.GetType().GetField("Retorno").GetValue(saida));
            }
            catch (Exception ex)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + operacao + " -> Fault: " + ex.Message);
                contexto.Response.StatusCode = 500;
                corpo = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"" + SOAP + "\"><soap:Body><soap:Fault><faultcode>soap:Client</faultcode><faultstring>" +
                    System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault></soap:Body></soap:Envelope>");
            }
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = corpo.Length;
            contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
            contexto.Response.Close();
        }

        private static XmlSerializer Serializador(Type tipo, string elemento)
        {
            lock (serializadores)
            {
                if (!serializadores.ContainsKey(tipo))
                    serializadores[tipo] = new XmlSerializer(tipo, new XmlRootAttribute(elemento) { Namespace = NS });
                return serializadores[tipo];
            }
        }

        private static object Le(XmlNode parametro, Type tipo, string elemento)
        {
            if (parametro == null)
                return null;
            return Serializador(tipo, elemento).Deserialize(new XmlNodeReader(parametro));
        }

        private static byte[] Envelope(string operacao, object saida, string elemento)
        {
            MemoryStream ms = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SOAP);
                w.WriteStartElement("soap", "Body", SOAP);
                w.WriteStartElement("ws_nfe." + operacao + "Response", NS);
                Serializador(saida.GetType(), elemento).Serialize(w, saida);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return ms.ToArray();
        }
    }
}
