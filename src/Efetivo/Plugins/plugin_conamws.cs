/*
 * Adapts the integrator's NFS-e requests (send an RPS batch, query a batch, query an NFS-e by RPS,
 * cancel) to a municipal SOAP web service reached through the generated ws_nfe client. Each
 * networked operation converts the incoming request into the service's SDT object, serializes it
 * for the log, sets process-wide TLS settings, calls the service, then serializes the reply and
 * reads it back with XmlDocument to build an answer in the nfse.xsd namespace. Results are also
 * kept as one-line files under a "lotes" folder, keyed by CNPJ plus series/number or note number,
 * and later queries and cancellations read those files. Login codes and switches come from
 * "integrador_nfse.xml" in the working directory, and two instance fields carry the last raw reply
 * and note number from a query or cancellation to the save step that ends it.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Security.Cryptography.Xml;
using System.Net;
using System.Text;

using nfsecomum;
using nfse_conamws;
using Funcoes;
using nfsetipos;
using System.Globalization;

namespace plugins
{
    /// <summary>
    /// Plugin for the IPluginSolucao contract. Every public entry point returns its XML answer
    /// through the ref string resposta. The certificado parameter of those methods is passed in,
    /// but no shown step reads it.
    /// </summary>
    public class plugin_conamws : IPluginSolucao
    {
        /// <summary>
        /// VERSAONOVA is what Versao reports to the host; VERSAO is only written into the log at
        /// the start of each operation.
        /// </summary>
        private const string VERSAONOVA = "11";
        private const string VERSAO = "v11 07/04/2022";

        private const string CABECALHO = "<cabecalho versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

        /// <summary>
        /// Raw serialized service reply from the latest BeltaroConsultarLoteRps or
        /// BeltaroCancelarNfse call. It is written to disk together with gsNumeroNota at the end of
        /// those methods.
        /// </summary>
        private string gsXmlPrefeitura = "";
        /// <summary>
        /// Note number whose raw reply should be saved. Query and cancel reset it to "" first and
        /// set it only on success, so an empty value means the final GravaXmlPrefeitura step is
        /// skipped.
        /// </summary>
        private string gsNumeroNota = "";


        /// <summary>
        /// Reports the plugin version string to the host through the ref parameter.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Hands back the production and test WSDL addresses. Both keep the literal UF.MUNICIPIO
        /// path segment; the service calls below use whatever url the caller passes, not these
        /// values.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://nfe.etransparencia.com.br/UF.MUNICIPIO/webservice/aws_nfe.aspx?wsdl";
            homologacao = "https://nfehomologacao.etransparencia.com.br/UF.MUNICIPIO/webservice/aws_nfe.aspx?wsdl";
        }

        /// <summary>
        /// Server-certificate callback installed on ServicePointManager before each service call.
        /// It logs the certificate subject and accepts the connection only when SslPolicyErrors is
        /// None, so any chain or name error makes the TLS handshake fail and the ws_nfe call throw
        /// to the caller.
        /// </summary>
        private static bool ValidaCertificado(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }


        /// <summary>
        /// Sends an RPS batch through PROCESSARPS. When the service answers Retorno true, the
        /// answer carries the protocol the service returned. Otherwise a protocol "serie.numero" is
        /// built from the first ComplementoRps, and an error ConsultarLoteRpsResposta is stored
        /// under "CNPJ.serie.numero", so a later BeltaroConsultarLoteRps with that dotted protocol
        /// reads the stored file instead of calling the service. Service and parsing exceptions are
        /// not caught here.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_conamws BeltaroEnviarLoteRps "+VERSAO);

            /*
             * CONVERSÃO
             * lote BELTARO -> lote Conam
             */
            Sdt_ProcessarpsIn loteOriginal = this.ConverteEnviarLoteRpsEnvio(envio);

            //Metodos
            Stream xmlStream = new MemoryStream(512000);
            // Serializes the converted request into memory only so it can be logged; the ws_nfe
            // client does its own serialization for the call.
            System.Xml.Serialization.XmlSerializer meuSerializaXml = new System.Xml.Serialization.XmlSerializer(typeof(Sdt_ProcessarpsIn));
            meuSerializaXml.Serialize(xmlStream, loteOriginal);
            // Serialize leaves the stream positioned at its end; without rewinding, Read would
            // copy no bytes and the log would show an empty string.
            xmlStream.Seek(0, SeekOrigin.Begin);
            // The 512000 passed to MemoryStream is only its initial capacity; Length is the real
            // number of bytes written, and the array is sized from it.
            byte[] xmlBytes = new byte[xmlStream.Length];
            xmlStream.Read(xmlBytes, 0, (int)xmlStream.Length);
            string xml = System.Text.Encoding.UTF8.GetString(xmlBytes);

            Log.WriteLine("ENVIO convertido\r\n" + xml);

            // These ServicePointManager settings are static, so they apply to every later HTTP
            // request in the process, not only to this client. Expect100Continue false sends the
            // body at once instead of waiting for a 100 Continue reply, and only TLS 1.2 is
            // offered.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            ws_nfe cli = new ws_nfe();
            cli.Url = url;
            // Synchronous SOAP call. Network, TLS or SOAP faults surface as exceptions to the
            // caller of BeltaroEnviarLoteRps.
            Sdt_ProcessarpsOut retornoOriginal = cli.PROCESSARPS(loteOriginal);
            xmlStream = new MemoryStream(512000);
            // The typed reply is serialized back to XML so it can be logged and then searched by
            // element name with XmlDocument, without depending on the generated reply types.
            meuSerializaXml = new System.Xml.Serialization.XmlSerializer(typeof(Sdt_ProcessarpsOut));
            meuSerializaXml.Serialize(xmlStream, retornoOriginal);
            xmlStream.Seek(0, SeekOrigin.Begin);
            xmlBytes = new byte[xmlStream.Length];
            xmlStream.Read(xmlBytes, 0, (int)xmlStream.Length);
            string x = System.Text.Encoding.UTF8.GetString(xmlBytes);
            
            Log.WriteLine("RESPOSTA\r\n" + x);

            string protocolo;

            XmlDocument xml2 = new XmlDocument();
            xml2.LoadXml(x);
            XmlNodeList lista;
            // GetElementsByTagName with "*" as the namespace matches the local name in any
            // namespace. Only the first Retorno element decides success, and ToUpper makes "true",
            // "True" and "TRUE" all count.
            lista = xml2.GetElementsByTagName("Retorno", "*");
            Log.WriteLine("retorno = "+lista[0].InnerText.ToUpper());
            if (lista[0].InnerText.ToUpper().Equals("TRUE"))
            {
                Log.WriteLine("Nota processada com sucesso");

                /*
                 * Protocolo
                 */
                lista = xml2.GetElementsByTagName("Protocolo", "*");
                // On success the protocol comes from the first Protocolo element of the reply.
                // DataRecebimento is the first RPS's DataEmissao formatted as yyyy-MM-ddTHH:mm:ss,
                // not a time taken from the service.
                resposta = "<EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote><DataRecebimento>" +
                    envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento><Protocolo>" + lista[0].InnerText + "</Protocolo></EnviarLoteRpsResposta>";
                

            }
            else
            {
                Log.WriteLine("Nota processada com erros");
                // Becomes true when any error Description contains "Em Processamento"; the stored
                // query answer then carries Situacao 2 instead of 3.
                bool erroSemFalha = false;
                string mensagens = "";
                lista = xml2.GetElementsByTagName("Message", "*");
                Log.WriteLine("Lista erros : " + lista.Count);
                if (lista != null && lista.Count > 0)
                {

                    // Each Message element yields one MensagemRetorno built from its Id and
                    // Description children. A missing child leaves that field as "".
                    for (int i = 0; i < lista.Count; i++)
                    {
                        XmlNode node = lista[i];
                        Log.WriteLine("erro: " + node.InnerText);
                        string Id = "";
                        string Description = "";
                        foreach (XmlNode node2 in node.ChildNodes)
                        {
                            if (node2.LocalName.Equals("Id"))
                                Id = node2.InnerText;
                            else if (node2.LocalName.Equals("Description"))
                            {
                                Description = node2.InnerText;
                                Log.WriteLine("Em processamento ? " + (Description.Contains("Em Processamento") ? "sim" : "não"));
                                if (Description.Contains("Em Processamento"))
                                    erroSemFalha = true;
                            }
                        }
                        mensagens = mensagens + "<MensagemRetorno><Codigo>" + Id + "</Codigo><Mensagem>" + Description + "</Mensagem></MensagemRetorno>";
                        Log.WriteLine("lista de erros \r\n" + lista);
                    }
                }

                // Builds the protocol from the first ComplementoRps only, e.g. series "A1" and
                // number "15" give "A1.15". The dot is what BeltaroConsultarLoteRps checks to read
                // the stored file instead of calling the service.
                protocolo = envio.ComplementoRps[0].IdentificacaoRps.Serie + "." + envio.ComplementoRps[0].IdentificacaoRps.Numero;


                // The send still returns a normal-looking EnviarLoteRpsResposta with the built
                // protocol; the errors reach the caller only when it later queries that protocol.
                resposta = "<EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote><DataRecebimento>" +
                    envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></EnviarLoteRpsResposta>";
                

                // Situacao 2 marks the batch as still being processed, 3 as failed; the list holds
                // every message gathered above.
                string respostaConsulta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + (erroSemFalha ? "<Situacao>2</Situacao>" : "<Situacao>3</Situacao>") +
                    "<ListaMensagemRetorno>" + mensagens + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                // File key is CNPJ + "." + protocol, e.g. "CNPJ.A1.15".
                // LeArquivoConsultarloteRpsResposta rebuilds exactly this form from the CNPJ and
                // protocol, and a later successful query writes its own file under the same key,
                // replacing this one.
                string chave = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + protocolo;
                GravaRetornoConsultaErro(respostaConsulta, chave);
            }
        }


        //----------------------------
        // ENVIAR LOTE RPS SÍNCRONO
        //----------------------------
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            // Synchronous sending is not supported here; the answer is the generic not-implemented
            // XML produced by Rotinas.
            Log.WriteLine("plugin_conamws BeltaroEnviarLoteRpsSincrono "+VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }


        //----------------------------
        // CONSULTAR LOTE RPS
        //----------------------------
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Answers a batch query. A protocol without a dot is sent to the service through
            // CONSULTANOTASPROTOCOLO; a dotted protocol (built by BeltaroEnviarLoteRps on failure)
            // is answered from the stored file "CNPJ.protocolo". On success the answer has
            // Situacao 4 with one full NFS-e, and two control files are written for later lookups
            // and cancellation.
            Log.WriteLine("plugin_conamws BeltaroConsultarLoteRps "+VERSAO);
            // Reset so that the file-lookup path and the error path do not save the raw XML of a
            // note from an earlier call on this instance.
            gsNumeroNota = "";

            // Protocols returned by the service take this branch; the "serie.numero" protocols
            // built locally contain a dot and take the file branch below.
            if (!envio.ConsultarLoteRpsEnvio.Protocolo.Contains("."))
            {
                /*
                 * CONVERSÃO
                 * lote BELTARO -> lote Conam
                 */
                SDT_ConsultaProtocoloIn loteOriginal = this.ConverteConsultarLoteRpsEnvio(envio);


                //Metodos
                Stream xmlStream = new MemoryStream(512000);
                System.Xml.Serialization.XmlSerializer meuSerializaXml = new System.Xml.Serialization.XmlSerializer(typeof(SDT_ConsultaProtocoloIn));
                meuSerializaXml.Serialize(xmlStream, loteOriginal);
                xmlStream.Seek(0, SeekOrigin.Begin);
                byte[] xmlBytes = new byte[xmlStream.Length];
                xmlStream.Read(xmlBytes, 0, (int)xmlStream.Length);
                string xml = System.Text.Encoding.UTF8.GetString(xmlBytes);

                Log.WriteLine("ENVIO convertido\r\n" + xml);

                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;

                ws_nfe cli = new ws_nfe();
                cli.Url = url;
                // Synchronous SOAP call; exceptions are not caught here.
                SDT_ConsultaNotasProtocoloOut retornoOriginal = cli.CONSULTANOTASPROTOCOLO(loteOriginal);

                xmlStream = new MemoryStream(512000);
                meuSerializaXml = new System.Xml.Serialization.XmlSerializer(typeof(SDT_ConsultaNotasProtocoloOut));
                meuSerializaXml.Serialize(xmlStream, retornoOriginal);
                xmlStream.Seek(0, SeekOrigin.Begin);
                xmlBytes = new byte[xmlStream.Length];
                xmlStream.Read(xmlBytes, 0, (int)xmlStream.Length);
                string x = System.Text.Encoding.UTF8.GetString(xmlBytes);
                Log.WriteLine("RESPOSTA\r\n" + x);

                // guarda o retorno original
                gsXmlPrefeitura = x;

                XmlDocument xml2 = new XmlDocument();
                xml2.LoadXml(x);
                XmlNodeList lista;
                lista = xml2.GetElementsByTagName("Retorno", "*");
                // Only the first Retorno element decides success, compared without regard to case.
                if (lista[0].InnerText.ToUpper().Equals("TRUE"))
                {
                    Log.WriteLine("RPS processado com sucesso");
                    /*
                     * NumeroNFe
                     */
                    XmlNodeList listaNumNf = xml2.GetElementsByTagName("NumNf", "*");
                    XmlNodeList listaCodVernf = xml2.GetElementsByTagName("CodVernf", "*");

                    /*
                     * DataEmissao
                     */
                    lista = xml2.GetElementsByTagName("DtHrGerNf", "*");
                    
                    /*
                     * IdentificacaoRps
                     */
                    XmlNodeList listaNumRps = xml2.GetElementsByTagName("NumRps", "*");
                    XmlNodeList listaSerRps = xml2.GetElementsByTagName("SerRps", "*");

                    /*
                     * TotalServico
                     */
                    XmlNodeList listaVlNFS = xml2.GetElementsByTagName("VlNFS", "*");
                    
                    XmlNodeList listaSiglaUF = xml2.GetElementsByTagName("SiglaUFLocpre", "*");
                    
                    XmlNodeList listaDiscrSrv = xml2.GetElementsByTagName("DiscrSrv", "*");
                    XmlNodeList listaCodSrv = xml2.GetElementsByTagName("CodSrv", "*");

                    // Atribui valores para armazenar no xml de controle, na criação da nfse
                    
                    gsNumeroNota = listaNumNf[0].InnerText;

                    // Situacao 4 with a single CompNfse. Tipo, Status, IssRetido,
                    // ExigibilidadeISS, OptanteSimplesNacional, IncentivoFiscal and both
                    // CodigoMunicipio values are fixed literals; ValorLiquidoNfse and
                    // ValorServicos both take VlNFS. Only Discriminacao is passed through
                    // SecurityElement.Escape, so characters like & and < in it become entities.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao>" +
                    "<ListaNfse><CompNfse><Nfse versao=\"2.00\"><InfNfse><Numero>" + listaNumNf[0].InnerText + "</Numero><CodigoVerificacao>" + listaCodVernf[0].InnerText + "</CodigoVerificacao><DataEmissao>" + this.formataDataHora(lista[0].InnerText) + "</DataEmissao>" +
                    "<ValoresNfse><ValorLiquidoNfse>" + listaVlNFS[0].InnerText + "</ValorLiquidoNfse></ValoresNfse><EnderecoPrestadorServico /><OrgaoGerador><CodigoMunicipio>1234567</CodigoMunicipio><Uf>" + listaSiglaUF[0].InnerText + "</Uf></OrgaoGerador>" + 
                    "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + listaNumRps[0].InnerText + "</Numero>" +
                    "<Serie>" + listaSerRps[0].InnerText + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + this.formataDataHora(lista[0].InnerText) + "</DataEmissao> <Status>1</Status></Rps><Competencia>" + this.formataDataHora(lista[0].InnerText) +
                    "</Competencia> <Servico><Valores><ValorServicos>" + listaVlNFS[0].InnerText + "</ValorServicos></Valores><IssRetido>2</IssRetido><ItemListaServico>" + listaCodSrv[0].InnerText + "</ItemListaServico><Discriminacao>" + System.Security.SecurityElement.Escape(listaDiscrSrv[0].InnerText) + "</Discriminacao><CodigoMunicipio>1234567</CodigoMunicipio><ExigibilidadeISS>2</ExigibilidadeISS></Servico><Prestador /><OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";

                    // Key "CNPJ.serie.numeroRps" is the one BeltaroConsultarNfseRps reads and the
                    // one BeltaroEnviarLoteRps uses for its error file, so a successful query
                    // replaces any earlier error answer for that RPS.
                    string chave = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + listaSerRps[0].InnerText + "." + listaNumRps[0].InnerText;
                    GravaRetornoConsultarLote(listaNumNf[0].InnerText, listaNumRps[0].InnerText, listaCodVernf[0].InnerText, this.formataDataHora(lista[0].InnerText), listaSerRps[0].InnerText, chave, listaVlNFS[0].InnerText, false);

                    // Second copy keyed by "CNPJ.numeroNfse" with cancelamento true, so the note
                    // value is appended after the closing tag; ConverteCancelarNfseEnvio reads
                    // this file by NFS-e number and splits that value off.
                    string chaveCancelada = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + listaNumNf[0].InnerText;
                    GravaRetornoConsultarLote(listaNumNf[0].InnerText, listaNumRps[0].InnerText, listaCodVernf[0].InnerText, this.formataDataHora(lista[0].InnerText), listaSerRps[0].InnerText, chaveCancelada, listaVlNFS[0].InnerText, true);

                }
                else
                {
                    // Error path: no control file is written here, only the answer is returned.
                    Log.WriteLine("RPS processado com erros");
                    string mensagens = "";
                    // Both "Aguardando Processamento" and "Em Processamento" count as not-failed
                    // here, while the send path checks only the latter.
                    bool erroSemFalha = false;
                    lista = xml2.GetElementsByTagName("Message", "*");
                    Log.WriteLine("Lista erros : " + lista.Count);
                    if (lista != null && lista.Count > 0)
                    {

                        for (int i = 0; i < lista.Count; i++)
                        {
                            XmlNode node = lista[i];
                            Log.WriteLine("erro: " + node.InnerText);
                            string Id = "";
                            string Description = "";
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                if (node2.LocalName.Equals("Id"))
                                    Id = node2.InnerText;
                                else if (node2.LocalName.Equals("Description"))
                                {
                                    Description = node2.InnerText;
                                    
                                    /*
                                     * Caso a nota esteja aguardando processamento, o erro é enviado
                                     * como em processamento, com Situacao 2 em vez de 3,
                                     * para que a nota não seja reenviada.
                                     */
                                    if ( Description.Contains("Aguardando Processamento") || Description.Contains("Em Processamento"))
                                        erroSemFalha = true;
                                }
                            }
                            // Accumulates one MensagemRetorno per Message element with its Id as
                            // Codigo and Description as Mensagem.
                            mensagens = mensagens + "<MensagemRetorno><Codigo>" + Id + "</Codigo><Mensagem>" + Description + "</Mensagem></MensagemRetorno>";
                        }
                    }

                    // Situacao 2 when any message said the note is waiting or in processing, else
                    // 3.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + (erroSemFalha ? "<Situacao>2</Situacao>" : "<Situacao>3</Situacao>") +
                        "<ListaMensagemRetorno>" + mensagens + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";  
                }

                
            }
            else
            {
                // Returns the stored file content unchanged, or the code-99 "not found" answer
                // when the file cannot be read.
                resposta = LeArquivoConsultarloteRpsResposta(
                    envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item,
                    envio.ConsultarLoteRpsEnvio.Protocolo
                    );
            }

            // Runs for both branches but only the success branch sets gsNumeroNota, so the raw
            // reply is saved only for a note that was found.
            if (gsNumeroNota != "")
            {
                GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item,
                                                              gsNumeroNota,
                                                              gsXmlPrefeitura);
            }
        }


        //----------------------------
        // CONSULTAR NFSE RPS
        //----------------------------
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Answers a query by RPS without calling the service: it reads the file
            // "CNPJ.serie.numero" written by the batch query or the failed send, then reshapes it
            // into a ConsultarNfseRpsResposta.
            Log.WriteLine("plugin_conamws BeltaroConsultarNfseRps "+VERSAO);

            string chave1 = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            string chave2 = envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            resposta = this.LeArquivoConsultarloteRpsResposta(chave1, chave2);
            // Renames both the opening and closing root tags. Files written by a successful query
            // already use ConsultarNfseRpsResposta, so this changes only error files and the
            // not-found answer.
            resposta = resposta.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta");

            if ( resposta.Contains("<Situacao>") )
            {
                // Removes the first Situacao element, whose closing tag "</Situacao>" is 11
                // characters long; e.g. "<R><Situacao>3</Situacao><L/></R>" becomes "<R><L/></R>".
                resposta = resposta.Substring(0, resposta.IndexOf("<Situacao>")) + resposta.Substring(resposta.IndexOf("</Situacao>") + 11);
            }
        }


        //----------------------------
        // CONSULTAR NFSE
        //----------------------------
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Range queries are not supported; the generic not-implemented answer is given the
            // nfse.xsd namespace on its root.
            Log.WriteLine("plugin_conamws BeltaroConsultarNfse "+VERSAO);

            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfseFaixa");
            resposta = resposta.Replace("<ConsultarNfseFaixaResposta>", "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
            // The empty Correcao element is dropped from the answer.
            resposta = resposta.Replace("<Correcao></Correcao>", "");
        }


        //----------------------------
        // CANCELAR NFSE
        //----------------------------
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Cancels an NFS-e through CANCELANOTAELETRONICA. The request needs the RPS number,
            // series and value, which ConverteCancelarNfseEnvio reads from the control file
            // written by a successful batch query; without that file no service call is made.
            Log.WriteLine("plugin_conamws BeltaroCancelarNfse "+VERSAO);
            // Reset so the raw reply is saved only when MontaRetCancelamento runs on a successful
            // cancellation in this call.
            gsNumeroNota = "";
            /*
             * CONVERSÃO
             * Cancelamento BELTARO -> Cancelamento Prefeitura
             */
            Sdt_CancelaNFE loteOriginal = this.ConverteCancelarNfseEnvio(envio);
            // Null means the control file for this note could not be read or parsed; an E99 answer
            // is returned and the service is never called.
            if (loteOriginal == null)
            {
                resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro ao ler conteúdo do arquivo de controle da nota.</Mensagem><Correcao>Verificar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
                return;
            }

            //Metodos
            Stream xmlStream = new MemoryStream(512000);
            // Serialized only for the log, the same way as in the send path.
            System.Xml.Serialization.XmlSerializer meuSerializaXml = new System.Xml.Serialization.XmlSerializer(typeof(Sdt_CancelaNFE));
            meuSerializaXml.Serialize(xmlStream, loteOriginal);
            xmlStream.Seek(0, SeekOrigin.Begin);
            byte[] xmlBytes = new byte[xmlStream.Length];
            xmlStream.Read(xmlBytes, 0, (int)xmlStream.Length);
            string xml = System.Text.Encoding.UTF8.GetString(xmlBytes);

            Log.WriteLine("ENVIO convertido\r\n" + xml);

            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;

            ws_nfe cli = new ws_nfe();
            cli.Url = url;
            // Synchronous SOAP call; exceptions are not caught here, unlike the conversion of its
            // reply below.
            Sdt_RetornoCancelaNFE retornoOriginal = cli.CANCELANOTAELETRONICA(loteOriginal);
            xmlStream = new MemoryStream(512000);
            meuSerializaXml = new System.Xml.Serialization.XmlSerializer(typeof(Sdt_RetornoCancelaNFE));
            meuSerializaXml.Serialize(xmlStream, retornoOriginal);
            xmlStream.Seek(0, SeekOrigin.Begin);
            xmlBytes = new byte[xmlStream.Length];
            xmlStream.Read(xmlBytes, 0, (int)xmlStream.Length);
            string x = System.Text.Encoding.UTF8.GetString(xmlBytes);
            Log.WriteLine("RESPOSTA\r\n" + x);

            
            // guarda o retorno original
            gsXmlPrefeitura = x;

            // The conversion also sets gsNumeroNota on success, which enables the save step that
            // follows.
            resposta = ConverteCancelarNfseRespostaOrig(x, envio);

            /* 
             * RETORNO CONVERTIDO
             */
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);

            // Stores the raw municipal cancellation reply under the CNPJ and the note number
            // chosen by MontaRetCancelamento.
            if (gsNumeroNota != "")
            {
                GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item,
                                                                  gsNumeroNota,
                                                                  gsXmlPrefeitura);
            }
        }

        /// <summary>
        /// Turns the service's cancellation reply into a CancelarNfseResposta. Success needs the
        /// first Retorno's trimmed text to be exactly lowercase "true", unlike the case-insensitive
        /// checks elsewhere. Any exception, including an absent Retorno element making msgs[0]
        /// null, yields the generic E99 answer.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respostaPref, BeltaroCancelarNfseEnvio envio)
        {
            string retorno = "";

            try
            {
                //Cancelada com sucesso
                XmlDocument x = new XmlDocument();
                XmlNodeList msgs = null;
                XmlNodeList lstMsg = null;

                x.LoadXml(respostaPref);
                msgs = x.GetElementsByTagName("Retorno", "*");

                if ((msgs != null) && msgs[0].InnerText.Trim().Equals("true"))
                {
                    // The success answer starts with an XML declaration and wraps the
                    // RetCancelamento built by MontaRetCancelamento; the error answers below have
                    // no declaration.
                    retorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + this.MontaRetCancelamento(respostaPref, envio) + "</CancelarNfseResposta>";
                }
                else
                {
                    lstMsg = x.GetElementsByTagName("Message", "*");

                    string tempMensagem = "";
                    foreach (XmlNode xn in lstMsg)
                    {
                        // Each Message element gives two E99 entries, from its first and second
                        // child nodes, both prefixed "ID: "; a Message with fewer than two
                        // children throws and falls to the catch.
                        tempMensagem += "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>ID: " + xn.ChildNodes[0].InnerText + "</Mensagem></MensagemRetorno>" +
                            "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>ID: " + xn.ChildNodes[1].InnerText + "</Mensagem></MensagemRetorno>";
                    }

                    retorno = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + tempMensagem + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }
            }
            catch
            {
                // Reached on any parsing or lookup failure in the block above; the caller still
                // receives a well-formed answer.
                Log.WriteLine("Nota com erro 2: catch");

                retorno = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_conamws</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }

            return retorno;
        }

        /// <summary>
        /// ConverteEnviarLoteRpsEnvio
        /// </summary>
        private Sdt_ProcessarpsIn ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio tiposEnviar)
        {
            // With pt-BR, the "0.00" format writes a comma as decimal separator, e.g. 1234.5m
            // becomes "1234,50"; the Reg90 totals parse the strings back with the same culture.
            CultureInfo padraoBrasil = new CultureInfo("pt-BR");

            EnviarLoteRpsEnvio original = tiposEnviar.EnviarLoteRpsEnvio;
            tcComplementoLote complemento = tiposEnviar.ComplementoLote;
            Sdt_ProcessarpsIn x = new Sdt_ProcessarpsIn();
            x.Login = new Sdt_ProcessarpsInLogin();
            x.SDTRPS = new Sdt_ProcessarpsInSDTRPS();

            // obtem o cnpj para capturar a tag
            string cnpj = original.LoteRps.CpfCnpj.Item;
            String[] strVetor;

            // The "chave" tag holds two parts separated by '|', e.g. "a|b" gives CodigoUsuario "a"
            // and CodigoContribuinte "b"; empty parts leave the login fields unset.
            string chave = CarregaTagIntegrador_nfse(cnpj, "chave");
            if (!chave.Equals(""))
            {
                strVetor = chave.Split('|');
                if ((strVetor[0] != null) && (!strVetor[0].Equals("")))
                    x.Login.CodigoUsuario = strVetor[0];
                if ((strVetor[1] != null) && (!strVetor[1].Equals("")))
                    x.Login.CodigoContribuinte = strVetor[1];
            }

            // The competence of the first RPS stands for the whole batch.
            DateTime competencia = original.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Competencia;
            // In a dd/MM/yyyy string the characters at 6-9 are the year and at 3-4 the month.
            x.SDTRPS.Ano = competencia.ToString("dd/MM/yyyy").Substring(6, 4);
            x.SDTRPS.Mes = competencia.ToString("dd/MM/yyyy").Substring(3, 2);

            x.SDTRPS.CPFCNPJ = original.LoteRps.CpfCnpj.Item;

            // Start and end of the period are the same competence date, giving a one-day range.
            x.SDTRPS.DTIni = competencia.ToString("dd/MM/yyyy");
            x.SDTRPS.DTFin = competencia.ToString("dd/MM/yyyy");
            // A "tagVersao" value from the configurator for this CNPJ overrides the version
            // carried in the lot.
            string tagVersao = FunGenericas.BuscaComplementosConfigurador(cnpj, "tagVersao");
            if (tagVersao != "")
                x.SDTRPS.Versao = tagVersao;
            else
                x.SDTRPS.Versao = original.LoteRps.versao;

            // Tax regime is decided from the first RPS only: "4" for OptanteSimplesNacional 1,
            // also sending the adhesion date and ISS rate; otherwise "1" when ValorIss is positive
            // and "2" when it is zero or negative.
            if (original.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional == 1)
            {
                x.SDTRPS.TipoTrib = "4";
                x.SDTRPS.DtAdeSN = competencia.ToString("dd/MM/yyyy");
                x.SDTRPS.AlqIssSN_IP = original.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.Aliquota.ToString("0.00", padraoBrasil);
            }
            else if (original.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss > 0)
                x.SDTRPS.TipoTrib = "1";
            else
                x.SDTRPS.TipoTrib = "2";

            //################################################################ Inicia o foreach aqui !
            x.SDTRPS.Reg20 = new Sdt_ProcessarpsInSDTRPSReg20Item[original.LoteRps.ListaRps.Length];
            // Counts Reg30 tax lines over all RPS; it ends up in Reg90.QtdReg30.
            int countReg30 = 0;
            for (int idListaRPS = 0; idListaRPS < x.SDTRPS.Reg20.Length; idListaRPS++)
            {
                tcInfRps rps = original.LoteRps.ListaRps[idListaRPS].InfDeclaracaoPrestacaoServico.Rps;
                tcInfDeclaracaoPrestacaoServico dec = original.LoteRps.ListaRps[idListaRPS].InfDeclaracaoPrestacaoServico;
                tcValoresDeclaracaoServico valores = original.LoteRps.ListaRps[idListaRPS].InfDeclaracaoPrestacaoServico.Servico.Valores;
                x.SDTRPS.Reg20[idListaRPS] = new Sdt_ProcessarpsInSDTRPSReg20Item();
                Sdt_ProcessarpsInSDTRPSReg20Item destino = x.SDTRPS.Reg20[idListaRPS];

                destino.TipoNFS = "RPS";
                // The round trip through int drops leading zeros, e.g. "000123" becomes "123"; a
                // non-numeric number throws FormatException to the caller.
                destino.NumRps = int.Parse(rps.IdentificacaoRps.Numero).ToString();
                destino.SerRps = rps.IdentificacaoRps.Serie;
                destino.DtEmi = rps.DataEmissao.ToString("dd/MM/yyyy");
                // IssRetido 1 means the ISS is withheld by the taker; any other value is sent as
                // "NAO".
                destino.RetFonte = dec.Servico.IssRetido == 1 ? "SIM" : "NAO";

                destino.CodSrv = dec.Servico.ItemListaServico;
                destino.DiscrSrv = dec.Servico.Discriminacao;

                // Note value is the service value minus both discounts, e.g. 1000 - (50 + 0) gives
                // "950,00"; deductions are not subtracted here.
                destino.VlNFS = (valores.ValorServicos - (valores.DescontoIncondicionado + valores.DescontoCondicionado)).ToString("0.00", padraoBrasil);

                destino.VlDed = valores.ValorDeducoes.ToString("0.00", padraoBrasil);
                // The deduction description lists each positive federal tax followed by a
                // backslash, e.g. "COFINS: 30,00\PIS: 6,50\"; when ValorDeducoes is zero DiscrDed
                // stays unset.
                if (valores.ValorDeducoes > 0)
                {
                    destino.DiscrDed = "";
                    if (valores.ValorCofins > 0)
                        destino.DiscrDed += "COFINS: " + valores.ValorCofins.ToString("0.00", padraoBrasil) + "\\";
                    if (valores.ValorCsll > 0)
                        destino.DiscrDed += "CSLL: " + valores.ValorCsll.ToString("0.00", padraoBrasil) + "\\";
                    if (valores.ValorInss > 0)
                        destino.DiscrDed += "INSS: " + valores.ValorInss.ToString("0.00", padraoBrasil) + "\\";
                    if (valores.ValorIr > 0)
                        destino.DiscrDed += "IR: " + valores.ValorIr.ToString("0.00", padraoBrasil) + "\\";
                    if (valores.ValorPis > 0)
                        destino.DiscrDed += "PIS: " + valores.ValorPis.ToString("0.00", padraoBrasil) + "\\";
                }

                // Tax base also subtracts deductions, e.g. 1000 - (100 + 50 + 0) gives "850,00";
                // the Reg30 rates are computed from this rounded string.
                destino.VlBasCalc = (valores.ValorServicos - (valores.ValorDeducoes + valores.DescontoIncondicionado + valores.DescontoCondicionado)).ToString("0.00", padraoBrasil);

                destino.AlqIss = valores.Aliquota.ToString("0.00", padraoBrasil);
                // Withheld ISS goes to VlIssRet with VlIss "0,00"; otherwise the same amount goes
                // to VlIss and VlIssRet is "0,00". The Reg90 totals depend on this split.
                if (dec.Servico.IssRetido==1)
                {
                    destino.VlIss = "0,00";
                    destino.VlIssRet = valores.ValorIss.ToString("0.00", padraoBrasil);
                }
                else
                {
                    destino.VlIss = valores.ValorIss.ToString("0.00", padraoBrasil);
                    destino.VlIssRet = "0,00";
                }
                //############################################ Fim do Sdt_ProcessarpsInSDTRPSReg20Item

                /*
                 * TOMADOR
                 */
                bool consumidor = false;
                bool exterior = false;
                string email = null;
                tcDadosTomador tomador = dec.Tomador;
                // The provider address comes from the lot's DadosPrestador and is the same for
                // every RPS in the batch.
                tcEndereco endPres = tiposEnviar.ComplementoLote.DadosPrestador.Endereco;
                // With no taker the note is issued to "CONSUMIDOR" with no address, in the
                // provider's municipality and UF.
                if (dec.Tomador == null)
                {
                    consumidor = true;
                    destino.CpfCnpTom = "CONSUMIDOR";

                    destino.TipoLogtom = null;
                    destino.LogTom = null;
                    destino.NumEndTom = null;
                    destino.ComplEndTom = null;
                    destino.BairroTom = null;
                    destino.MunTom = complemento.NomeMunicipioPrestador;
                    destino.SiglaUFTom = endPres.Uf;
                    destino.CepTom = null;
                    destino.InscricaoMunicipal = null;

                }
                else
                {
                    // Identification is optional; without it CpfCnpTom stays unset while the name
                    // and address are still copied.
                    if (tomador.IdentificacaoTomador != null)
                    {
                        destino.CpfCnpTom = tomador.IdentificacaoTomador.CpfCnpj.Item;
                        if (tomador.IdentificacaoTomador.InscricaoMunicipal != null)
                            destino.InscricaoMunicipal = tomador.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    destino.RazSocTom = tomador.RazaoSocial;
                    if (tomador.Endereco != null)
                    {
                        if (!string.IsNullOrEmpty(tomador.Endereco.Endereco))
                        {
                            // Street-type rule: when the address text already names AVENIDA,
                            // starts with "AV", or contains PRAÇA/PRACA, ALAMEDA or RUA,
                            // TipoLogtom stays null; any other text gets "RUA", e.g. "TRAVESSA X"
                            // matches none of them and is sent with "RUA". Checks run in this
                            // order and RUA matches anywhere in the text.
                            if ((tomador.Endereco.Endereco.ToUpper().Contains("AVENIDA")) || (tomador.Endereco.Endereco.ToUpper().Substring(0, 2).Equals("AV")))
                            {
                                Log.WriteLine("TipoLog: AVENIDA");
                                destino.TipoLogtom = null;
                            }
                            else if ((tomador.Endereco.Endereco.ToUpper().Contains("PRAÇA")) || (tomador.Endereco.Endereco.ToUpper().Contains("PRACA")))
                            {
                                Log.WriteLine("TipoLog: PRACA");
                                destino.TipoLogtom = null;
                            }
                            else if (tomador.Endereco.Endereco.ToUpper().Contains("ALAMEDA"))
                            {
                                Log.WriteLine("TipoLog: ALAMEDA");
                                destino.TipoLogtom = null;
                            }
                            else if (tomador.Endereco.Endereco.ToUpper().Contains("RUA"))
                            {
                                Log.WriteLine("TipoLog: RUA");
                                destino.TipoLogtom = null;
                            }
                            else
                            {
                                Log.WriteLine("TipoLog: UNDEFINED - RUA");
                                destino.TipoLogtom = "RUA";
                            }
                        }
                        destino.LogTom = tomador.Endereco.Endereco;
                        destino.NumEndTom = tomador.Endereco.Numero;
                        destino.ComplEndTom = tomador.Endereco.Complemento;
                        destino.BairroTom = tomador.Endereco.Bairro;

                        // The taker's municipality name comes from the ComplementoRps whose
                        // number, series and type match this RPS; if several match the last one
                        // wins, and with none the name is "".
                        string municipioNome = "";
                        for (int i = 0; i < tiposEnviar.ComplementoRps.Length; i++)
                        {
                            var idRps = tiposEnviar.ComplementoRps[i].IdentificacaoRps;

                            if (idRps.Numero.Equals(rps.IdentificacaoRps.Numero) && idRps.Serie.Equals(rps.IdentificacaoRps.Serie) && idRps.Tipo == rps.IdentificacaoRps.Tipo)
                            {
                                municipioNome = tiposEnviar.ComplementoRps[i].NomeMunicipioTomador;
                            }
                        }

                        destino.MunTom = municipioNome;
                        destino.CepTom = tomador.Endereco.Cep;
                        destino.SiglaUFTom = tomador.Endereco.Uf;

                        // UF "EX", in any case, marks a foreign taker: document and municipality
                        // become "EXTERIOR", and the CEP and municipal registration are cleared.
                        if (destino.SiglaUFTom != null && destino.SiglaUFTom.ToUpper().Equals("EX"))
                        {
                            exterior = true;
                            destino.CpfCnpTom = "EXTERIOR";
                            destino.MunTom = "EXTERIOR";
                            destino.CepTom = null;
                            destino.InscricaoMunicipal = null;
                        }

                        if (tomador.Contato != null)
                        {
                            if (tomador.Contato.Telefone != null)
                            {
                                // Phones longer than 10 characters are cut to their first 10.
                                if (tomador.Contato.Telefone.Length > 10)
                                    destino.Telefone = tomador.Contato.Telefone.Substring(0, 10);
                                else
                                    destino.Telefone = tomador.Contato.Telefone;
                            }
                            if (tomador.Contato.Email != null)
                                email = tomador.Contato.Email;
                        }
                    }
                }

                /*
                 * PRESTADOR
                 */
                if (!string.IsNullOrEmpty(endPres.ToString()))
                {
                    if ((endPres.Endereco.ToUpper().Contains("AVENIDA")) || (endPres.Endereco.ToUpper().Substring(0, 2).Equals("AV")))
                    {
                        Log.WriteLine("TipoLogLocPre: AVENIDA");
                        destino.TipoLogLocPre = null;
                    }
                    else if ((endPres.Endereco.ToUpper().Contains("PRAÇA")) || (endPres.Endereco.ToUpper().Contains("PRACA")))
                    {
                        Log.WriteLine("TipoLogLocPre: PRACA");
                        destino.TipoLogLocPre = null;
                    }
                    else if (endPres.Endereco.ToUpper().Contains("ALAMEDA"))
                    {
                        Log.WriteLine("TipoLogLocPre: ALAMEDA");
                        destino.TipoLogLocPre = null;
                    }
                    else if (endPres.Endereco.ToUpper().Contains("RUA"))
                    {
                        Log.WriteLine("TipoLogLocPre: RUA");
                        destino.TipoLogLocPre = null;
                    }
                    else
                    {
                        Log.WriteLine("TipoLogLocPre: UNDEFINED - RUA");
                        destino.TipoLogLocPre = "RUA";
                    }
                }
                destino.LogLocPre = endPres.Endereco;
                destino.NumEndLocPre = endPres.Numero;
                destino.ComplEndLocPre = endPres.Complemento;
                destino.BairroLocPre = endPres.Bairro;
                
                //A prefeitura está reclamando de dado errado, por este motivo resolvi enviar o nome do município por extenso
                destino.MunLocPre = complemento.NomeMunicipioPrestador;
                // UF and CEP of the place of service are those of the provider.
                destino.SiglaUFLocpre = endPres.Uf;
                destino.CepLocPre = endPres.Cep;

                destino.Email1 = email;

                // For consumer or foreign notes every place-of-service field is cleared, including
                // the values just assigned.
                if (consumidor || exterior)
                {
                    destino.TipoLogLocPre = null;
                    destino.LogLocPre = null;
                    destino.NumEndLocPre = null;
                    destino.ComplEndLocPre = null;
                    destino.BairroLocPre = null;
                    destino.MunLocPre = null;
                    destino.SiglaUFLocpre = null;
                    destino.CepLocPre = null;
                }

                // The second and third e-mails are sent as empty strings rather than left null.
                destino.Email2 = "";
                destino.Email3 = "";

                // Builds a dash-separated list of the taxes with positive values, e.g. COFINS and
                // IR give "COFINS-IR-", trimmed to "COFINS-IR" and split into two Reg30 lines. PIS
                // is added without a dash, so the trim matters only when PIS is zero.
                String texto = "";
                Log.WriteLine("valor do cofins: " + valores.ValorCofins);
                if (valores.ValorCofins > 0) texto += "COFINS-";
                if (valores.ValorCsll > 0) texto += "CSLL-";
                Log.WriteLine("valor do INSS: " + valores.ValorInss);
                if (valores.ValorInss > 0) texto += "INSS-";
                if (valores.ValorIr > 0) texto += "IR-";
                Log.WriteLine("valor do pis: " + valores.ValorPis);
                if (valores.ValorPis > 0) texto += "PIS";
                Log.WriteLine("Tributos = " + texto);
                if (!texto.Equals(""))
                {
                    if (texto.EndsWith("-"))
                    {
                        texto = texto.Substring(0, texto.Length - 1);
                    }

                    string[] arrayTributos = texto.Split('-');
                    destino.Reg30 = new Sdt_ProcessarpsInSDTRPSReg20ItemReg30Item[arrayTributos.Length];
                    // The base is parsed back from the formatted VlBasCalc, so the rates use the
                    // value rounded to two decimals.
                    decimal valorBase = decimal.Parse(destino.VlBasCalc, padraoBrasil);
                    for (int t = 0; t < arrayTributos.Length; t++)
                    {
                        destino.Reg30[t] = new Sdt_ProcessarpsInSDTRPSReg20ItemReg30Item();
                        Sdt_ProcessarpsInSDTRPSReg20ItemReg30Item destinoTributo = destino.Reg30[t];
                        switch (arrayTributos[t])
                        {
                            case "COFINS":
                                destinoTributo.TributoSigla = "COFINS";
                                // The rate is whatever FunGenericas.calculaAliquota returns for
                                // this base and tax value; the tax amount itself is sent as given
                                // in the request.
                                destinoTributo.TributoAliquota = FunGenericas.calculaAliquota(valorBase, valores.ValorCofins).ToString("0.00", padraoBrasil);
                                destinoTributo.TributoValor = valores.ValorCofins.ToString("0.00", padraoBrasil);
                                countReg30++;
                                break;
                            case "CSLL":
                                destinoTributo.TributoSigla = "CSLL";
                                destinoTributo.TributoAliquota = FunGenericas.calculaAliquota(valorBase, valores.ValorCsll).ToString("0.00", padraoBrasil);
                                destinoTributo.TributoValor = valores.ValorCsll.ToString("0.00", padraoBrasil);
                                countReg30++;
                                break;
                            case "INSS":
                                destinoTributo.TributoSigla = "INSS";
                                destinoTributo.TributoAliquota = FunGenericas.calculaAliquota(valorBase, valores.ValorInss).ToString("0.00", padraoBrasil);
                                destinoTributo.TributoValor = valores.ValorInss.ToString("0.00", padraoBrasil);
                                countReg30++;
                                break;
                            case "IR":
                                destinoTributo.TributoSigla = "IR";
                                destinoTributo.TributoAliquota = FunGenericas.calculaAliquota(valorBase, valores.ValorIr).ToString("0.00", padraoBrasil);
                                destinoTributo.TributoValor = valores.ValorIr.ToString("0.00", padraoBrasil);
                                countReg30++;
                                break;
                            case "PIS":
                                destinoTributo.TributoSigla = "PIS";
                                destinoTributo.TributoAliquota = FunGenericas.calculaAliquota(valorBase, valores.ValorPis).ToString("0.00", padraoBrasil);
                                destinoTributo.TributoValor = valores.ValorPis.ToString("0.00", padraoBrasil);
                                countReg30++;
                                break;
                        }
                    }
                }
            }
            //################################################################ Fim do foreach aqui !

            // Reg90
            x.SDTRPS.Reg90 = new Sdt_ProcessarpsInSDTRPSReg90();
            Sdt_ProcessarpsInSDTRPSReg90 Reg90 = x.SDTRPS.Reg90;
            Reg90.QtdRegNormal = x.SDTRPS.Reg20.Length.ToString();
            decimal valorNFS = 0;
            decimal valorIss = 0;
            decimal valorDed = 0;
            decimal valorIssRetTom = 0;
            decimal valorTributos = 0;
            // Every Reg20 entry contributes its value, ISS, deductions and withheld ISS; Reg30
            // lines add to ValorTributos only when their value is set.
            for (int i = 0; i < x.SDTRPS.Reg20.Length; i++)
            {
                Sdt_ProcessarpsInSDTRPSReg20Item nota = x.SDTRPS.Reg20[i];
                valorNFS = valorNFS + decimal.Parse(nota.VlNFS, padraoBrasil);
                valorIss = valorIss + decimal.Parse(nota.VlIss, padraoBrasil);
                valorDed = valorDed + decimal.Parse(nota.VlDed, padraoBrasil);
                valorIssRetTom = valorIssRetTom + decimal.Parse(nota.VlIssRet, padraoBrasil);
                if (nota.Reg30 != null)
                {
                    for (int v = 0; v < nota.Reg30.Length; v++)
                    {
                        if (nota.Reg30[v].TributoValor != null)
                            valorTributos = valorTributos + decimal.Parse(nota.Reg30[v].TributoValor, padraoBrasil);
                    }
                }
            }

            Reg90.ValorNFS = valorNFS.ToString("0.00", padraoBrasil);
            Reg90.ValorISS = valorIss.ToString("0.00", padraoBrasil);
            Reg90.ValorDed = valorDed.ToString("0.00", padraoBrasil);
            Reg90.ValorIssRetTom = valorIssRetTom.ToString("0.00", padraoBrasil);
            Reg90.QtdReg30 = countReg30.ToString();
            Reg90.ValorTributos = valorTributos.ToString("0.00", padraoBrasil);

            return x;
        }

        /// <summary>
        /// Converte ConsultarLoteRps BELTARO para CONAM
        /// </summary>
        public SDT_ConsultaProtocoloIn ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            SDT_ConsultaProtocoloIn x = new SDT_ConsultaProtocoloIn();
            x.Login = new SDT_ConsultaProtocoloInLogin();

            // obtem o cnpj para capturar a tag
            string cnpj = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;

            string chave = CarregaTagIntegrador_nfse(cnpj, "chave");
            String[] strVetor;
            if (!chave.Equals(""))
            {
                strVetor = chave.Split('|');
                if ((strVetor[0] != null) && (!strVetor[0].Equals("")))
                    x.Login.CodigoUsuario = strVetor[0];
                if ((strVetor[1] != null) && (!strVetor[1].Equals("")))
                    x.Login.CodigoContribuinte = strVetor[1];
            }

            x.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return x;
        }

        /// <summary>
        /// Converte CancelarNfse BELTARO para CONAM
        /// </summary>
        public Sdt_CancelaNFE ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            Sdt_CancelaNFE x = new Sdt_CancelaNFE();
            x.Login = new Sdt_CancelaNFELogin();

            // obtem o cnpj para capturar a tag
            string cnpj = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;

            string chave = CarregaTagIntegrador_nfse(cnpj, "chave");
            String[] strVetor;
            if (!chave.Equals(""))
            {
                strVetor = chave.Split('|');
                if ((strVetor[0] != null) && (!strVetor[0].Equals("")))
                    x.Login.CodigoUsuario = strVetor[0];
                if ((strVetor[1] != null) && (!strVetor[1].Equals("")))
                    x.Login.CodigoContribuinte = strVetor[1];
            }

            x.Nota = new Sdt_CancelaNFENota();

            // The cancellation reason is always this fixed text, whatever the request carries.
            x.Nota.MotivoCancelamento = "Erro de Digitação";

            // Retorna o número da NFS-e caso o número enviado seja acima de 11 caracteres.
            x.Nota.NumeroNota = int.Parse(retornaNumeroNfse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero));

            String strPathFile = "";
            String strResult = "";
            String strValorNF = "";

            // Puxa valores da nota na prefeitura para enviar na tag tcValores e Rps do cancelamento
            try
            {
                // The key is the normalised note number, matching the second file written by
                // BeltaroConsultarLoteRps.
                strPathFile = x.Nota.NumeroNota + "";


                // Verifica qual arquivo está sendo pesquisado
                strResult = LeArquivoConsultarloteRpsResposta(cnpj, strPathFile);
                // 27 is the length of "</ConsultarNfseRpsResposta>"; the text after it is the note
                // value appended when cancelamento was true, and the text up to it is the XML
                // parsed next.
                strValorNF = strResult.Substring(strResult.IndexOf("</ConsultarNfseRpsResposta>") + 27);
                strResult = strResult.Substring(0, strResult.IndexOf("</ConsultarNfseRpsResposta>") + 27);

                XmlDocument x2 = new XmlDocument();
                x2.LoadXml(strResult);
                XmlNodeList lista;
                lista = x2.GetElementsByTagName("IdentificacaoRps", "*");

                // The stored IdentificacaoRps has Numero as first child and Serie as second, as
                // written by GravaRetornoConsultarLote.
                string numRps = lista[0].ChildNodes[0].InnerText;
                string numSerie = lista[0].ChildNodes[1].InnerText;

                x.Nota.NumeroRps = int.Parse(numRps);
                x.Nota.SerieRPS = numSerie;
            }
            catch (Exception ex)
            {
                Log.WriteLine("ERRO ao ler conteúdo do arquivo de controle.");
                return null;
            }

            try
            {
                strValorNF = strValorNF.Replace(".", ",");
                x.Nota.ValorNota = Convert.ToDouble(strValorNF);
            }
            catch
            {
                x.Nota.ValorNota = 0;
            }

            // PodeCancelarGuia is always "N"; the note series is "NFE" unless the configurator has
            // a "SerieNota" value for this CNPJ.
            x.Nota.PodeCancelarGuia = "N";
            x.Nota.SerieNota = "NFE";

            String serieNota = FunGenericas.BuscaComplementosConfigurador(cnpj, "SerieNota");
            if (serieNota != "")
            {
                x.Nota.SerieNota = serieNota;
            }

            return x;
        }

        /// <summary>
        /// Looks up a per-CNPJ setting in "integrador_nfse.xml", loaded from the working directory
        /// on each call. The root is taken as the second top-level node, after the XML declaration;
        /// each child whose first element's text equals the CNPJ has its following siblings scanned
        /// for the tag's local name. The last match wins and "" means not found; errors loading the
        /// file propagate.
        /// </summary>
        public static string CarregaTagIntegrador_nfse(String cnpj, String tag)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load("integrador_nfse.xml");

            XmlNode nodes = doc.FirstChild.NextSibling;
            String result = "";

            foreach (XmlNode node in nodes)
            {
                XmlNode item = node.FirstChild;
                if (item.InnerText.Equals(cnpj))
                {
                    item = item.NextSibling;
                    while (item != null)
                    {
                        if (item.LocalName.Equals(tag))
                            result = item.InnerText;
                        item = item.NextSibling;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one control line: a ConsultarNfseRpsResposta with the note number, verification
        /// code, date and RPS identification, and with cancelamento true the note value appended
        /// after the closing tag. Status is written as 0 here, while the query answer itself uses
        /// 1.
        /// </summary>
        private void GravaRetornoConsultarLote(string numeronfse, string numerorps, string codver, string dataefe, string serie
                                                                    , string chave, string vlNF, Boolean cancelamento)
        {
            if (!Directory.Exists("lotes")) Directory.CreateDirectory("lotes");
            // StreamWriter on an existing path replaces its content, so the latest successful
            // query for a key overwrites the earlier file.
            StreamWriter sw = new StreamWriter(CaminhoArquivoLote(chave));

            Log.WriteLine("VL:" + vlNF);

            // Only the cancellation copy keeps the value; the RPS-keyed copy ends right after the
            // closing tag.
            vlNF = cancelamento ? vlNF : "";

            string resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>" + numeronfse + "</Numero><CodigoVerificacao>" + codver + "</CodigoVerificacao><DataEmissao>" + dataefe
                + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numerorps + "</Numero><Serie>" + serie + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + dataefe + 
                "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dataefe + "</Competencia> </InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>" + vlNF;

            sw.WriteLine(resposta);
            sw.Close();
        }

        /// <summary>
        /// Stores an error answer under the key so a later query or RPS lookup returns it; the
        /// answer must stay on one line because the reader takes only the first line.
        /// </summary>
        private void GravaRetornoConsultaErro(string resposta, string chave)
        {
            if (!Directory.Exists("lotes")) Directory.CreateDirectory("lotes");
            StreamWriter sw = new StreamWriter(CaminhoArquivoLote(chave));
            sw.WriteLine(resposta);
            sw.Close();
        }

        /// <summary>
        /// Reads the file "CNPJ.protocolo" from "lotes". Only the first line is returned, which is
        /// why every writer puts its XML on a single line. Any failure, a missing file or a key
        /// rejected by CaminhoArquivoLote, gives a Situacao 3 answer with code 99 naming the key.
        /// </summary>
        private string LeArquivoConsultarloteRpsResposta(String cnpj, String protocolo)
        {
            string chave = cnpj + "." + protocolo;
            string resposta = "";
            Log.WriteLine("Chave " + chave);
            try
            {
                if (!Directory.Exists("lotes")) Directory.CreateDirectory("lotes");
                StreamReader sr = new StreamReader(CaminhoArquivoLote(chave));
                resposta = sr.ReadLine();
                sr.Close();
                return resposta;
            }
            catch
            {
                return "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + chave + " não encontrado na pasta lotes!</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Resolves the key to a full path inside the "lotes" folder of the working directory. If
        /// the resolved path does not start with that folder plus a separator, e.g. a key with
        /// "..\" segments leading outside it, ArgumentException is thrown; the comparison ignores
        /// case.
        /// </summary>
        private static string CaminhoArquivoLote(string chave)
        {
            string pasta = Path.GetFullPath("lotes");
            string caminho = Path.GetFullPath(Path.Combine(pasta, chave));
            if (!caminho.StartsWith(pasta + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Chave de arquivo inválida: " + chave);
            return caminho;
        }

        /// <summary>
        /// Expects the service's day-first date-time: characters 6-9 year, 3-4 month, 0-1 day, and
        /// everything from index 11 on is appended after "T", so "dd/MM/yyyy HH:mm:ss" becomes
        /// "yyyy-MM-ddTHH:mm:ss". Shorter strings throw ArgumentOutOfRangeException.
        /// </summary>
        private string formataDataHora(string date)
        {
            return date.Substring(6, 4) + "-" + date.Substring(3, 2) + "-" + date.Substring(0, 2) + "T" + date.Substring(11);
        }

        /// <summary>
        /// Builds the RetCancelamento confirmation. It also sets gsNumeroNota, which makes
        /// BeltaroCancelarNfse save the raw reply under that number.
        /// </summary>
        private string MontaRetCancelamento(string respPrefeitura, BeltaroCancelarNfseEnvio envio)
        {
            XmlDocument xml2 = new XmlDocument();
            xml2.LoadXml(respPrefeitura);

            /*
             * NumeroNFe
             */
            string numeroNfseInformado = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            // The confirmation time is the local clock at conversion, not a time from the service.
            string time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");


            string numeroNFE = "";
            // With the "numeroNotaPrefeitura" switch on, the long informed number is reduced by
            // retornaNumeroNfse; otherwise it is echoed and used as the save key exactly as
            // informed.
            if (CarregaParamNumeroNotaPrefeitura(cnpj))
            {
                numeroNFE = retornaNumeroNfse(numeroNfseInformado);
            }
            else
                numeroNFE = numeroNfseInformado;

            gsNumeroNota = numeroNFE;

            // CodigoCancelamento is always 2, and the CNPJ is always placed in a Cnpj element.
            string retCancelamento = "<RetCancelamento xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + numeroNFE + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString() + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + time + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";
            return retCancelamento;
        }

        /// <summary>
        /// Descrição: Método que busca na tag <numeroNotaPrefeitura> do arquivo "integrador_nfse.xml" 
        /// o valor da tag e converte o resultado para S ou N indicando Sim ou Não a
        /// chave de busca para retorno do número da nota na Prefeitura Vinculada
        /// </summary>
        public static bool CarregaParamNumeroNotaPrefeitura(String cnpj)
        {
            // Same lookup as CarregaTagIntegrador_nfse with the fixed tag "numeroNotaPrefeitura";
            // true only for exactly lowercase "s", so "S", "N" or a missing tag all give false.
            XmlDocument doc = new XmlDocument();
            doc.Load("integrador_nfse.xml");

            XmlNode nodes = doc.FirstChild.NextSibling;
            String result = "";

            foreach (XmlNode node in nodes)
            {
                XmlNode item = node.FirstChild;
                if (item.InnerText.Equals(cnpj))
                {
                    item = item.NextSibling;
                    while (item != null)
                    {
                        if (item.LocalName.Equals("numeroNotaPrefeitura"))
                            result = item.InnerText;
                        item = item.NextSibling;
                    }
                }
            }
            return result.Equals("s");
        }

        /// <summary>
        /// Normalises an NFS-e number. When the trimmed text is longer than 11 characters the first
        /// 4 characters are dropped and the rest parsed as Int64 to remove leading zeros, e.g.
        /// "999900000123" becomes "123"; the result is then parsed as int, and an empty string
        /// gives "0". Non-numeric text or a value above int range throws.
        /// </summary>
        public static string retornaNumeroNfse(String numeroNfse)
        {
            int value = 0;
            if (numeroNfse.Trim().Length > 11)
                numeroNfse = Int64.Parse(numeroNfse.Substring(4)).ToString();
            if (!numeroNfse.Equals("") && numeroNfse != null)
                value = int.Parse(numeroNfse);
            return value.ToString();
        }
    }
}
