using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using nfse_conamws;
using nfsecomum;
using nfsetipos;
using plugins;
using stub_ws_nfe;
using Xunit;

namespace testes
{
    /// <summary>
    /// Operacoes que chamam o web service da prefeitura, aqui o stand-in de stubs/ws_nfe, sob pt-BR.
    /// </summary>
    public class PluginComPrefeituraTests : IDisposable
    {
        private const string SEM_CHAVE = "99888777000166";

        private readonly IPluginSolucao plugin = new plugin_conamws();
        private readonly PastaTemporaria pasta = new PastaTemporaria();
        private readonly ServidorWsNfe prefeitura;
        private readonly CultureInfo culturaAnterior = Thread.CurrentThread.CurrentCulture;

        public PluginComPrefeituraTests()
        {
            // Binding port 0 lets the OS pick a free loopback port, which is read and then
            // released so ServidorWsNfe can listen on it.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            prefeitura = new ServidorWsNfe(porta);
            // The plug-in runs under pt-BR, the culture the example host also sets, and expected
            // values such as "2,00" below are written with its decimal comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culturaAnterior;
            prefeitura.Dispose();
            pasta.Dispose();
        }

        /// <summary>
        /// This builds a non-Simples RPS of serie A without retained ISS and with a 2 % rate, so
        /// ValorIss follows the value: 100 gives 2 and 200 gives 4.
        /// </summary>
        private static tcDeclaracaoPrestacaoServico Rps(string numero, decimal valor, tcDadosTomador tomador)
        {
            return new tcDeclaracaoPrestacaoServico
            {
                InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico
                {
                    Rps = new tcInfRps { IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = 1 }, DataEmissao = new DateTime(2026, 12, 10, 9, 30, 0) },
                    Competencia = new DateTime(2026, 12, 10),
                    OptanteSimplesNacional = 2,
                    Tomador = tomador,
                    Servico = new tcDadosServico
                    {
                        IssRetido = 2, ItemListaServico = "01.07", Discriminacao = "Suporte tecnico",
                        Valores = new tcValoresDeclaracaoServico { ValorServicos = valor, Aliquota = 2, ValorIss = valor * 2 / 100 }
                    }
                }
            };
        }

        private static tcDadosTomador Tomador(string cpfCnpj, string uf)
        {
            return new tcDadosTomador
            {
                IdentificacaoTomador = new tcIdentificacaoTomador { CpfCnpj = new tcCpfCnpj { Item = cpfCnpj } },
                RazaoSocial = "Tomador " + cpfCnpj,
                Endereco = new tcEndereco { Endereco = "Rua das Flores", Numero = "10", Bairro = "Centro", Uf = uf, Cep = "37701000" }
            };
        }

        /// <summary>
        /// Each RPS gets a ComplementoRps that shares its IdentificacaoRps object and names the
        /// tomador's municipality. The prestador's address and municipality in ComplementoLote are
        /// what a consumer RPS falls back to.
        /// </summary>
        private static BeltaroEnviarLoteRpsEnvio Lote(string cnpj, params tcDeclaracaoPrestacaoServico[] listaRps)
        {
            tcComplementoRps[] complementos = new tcComplementoRps[listaRps.Length];
            for (int i = 0; i < listaRps.Length; i++)
                complementos[i] = new tcComplementoRps { IdentificacaoRps = listaRps[i].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps, NomeMunicipioTomador = "Pocos de Caldas" };
            return new BeltaroEnviarLoteRpsEnvio
            {
                EnviarLoteRpsEnvio = new EnviarLoteRpsEnvio { LoteRps = new tcLoteRps { NumeroLote = "5", versao = "2.00", CpfCnpj = new tcCpfCnpj { Item = cnpj }, ListaRps = listaRps } },
                ComplementoLote = new tcComplementoLote
                {
                    DadosPrestador = new tcDadosPrestador { Endereco = new tcEndereco { Endereco = "Avenida Brasil", Numero = "100", Bairro = "Centro", Uf = "SP", Cep = "13630000" } },
                    NomeMunicipioPrestador = "Pirassununga"
                },
                ComplementoRps = complementos
            };
        }

        private string Envia(BeltaroEnviarLoteRpsEnvio lote)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(lote, prefeitura.Url, null, ref resposta);
            return resposta;
        }

        private string ConsultaLote(string cnpj, string protocolo)
        {
            string resposta = "";
            var envio = new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Protocolo = protocolo, Prestador = new tcIdentificacaoPrestador { CpfCnpj = new tcCpfCnpj { Item = cnpj } } } };
            plugin.BeltaroConsultarLoteRps(envio, prefeitura.Url, null, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Only the note number varies; CNPJ, inscricao and municipio are fixed.
        /// </summary>
        private string Cancela(string numero)
        {
            string resposta = "";
            var identificacao = new tcIdentificacaoNfse { Numero = numero, CpfCnpj = new tcCpfCnpj { Item = PastaTemporaria.CNPJ }, InscricaoMunicipal = "12345", CodigoMunicipio = 3539301 };
            var envio = new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = new tcInfPedidoCancelamento { IdentificacaoNfse = identificacao } } } };
            plugin.BeltaroCancelarNfse(envio, prefeitura.Url, null, ref resposta);
            return resposta;
        }

        [Fact]
        public void EnviarLoteRps_devolve_o_protocolo_da_prefeitura()
        {
            string resposta = Envia(Lote(PastaTemporaria.CNPJ, Rps("1", 100, Tomador("44555666000199", "SP")), Rps("2", 50, Tomador("12345678909", "MG"))));

            Assert.Contains("<NumeroLote>5</NumeroLote><DataRecebimento>2026-12-10T09:30:00</DataRecebimento><Protocolo>1</Protocolo>", resposta);
            Assert.Equal(2, prefeitura.Prefeitura.UltimoLote.SDTRPS.Reg20.Length);
            // TipoTrib is 1 when no RPS is a Simples Nacional optant or has retained ISS; compare
            // 4 in the next test.
            Assert.Equal("1", prefeitura.Prefeitura.UltimoLote.SDTRPS.TipoTrib);
        }

        [Fact]
        public void EnviarLoteRps_simples_nacional_iss_retido_e_tributos_no_reg30()
        {
            tcDeclaracaoPrestacaoServico simplesRetido = Rps("1", 100, Tomador("44555666000199", "SP"));
            simplesRetido.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = 1;
            simplesRetido.InfDeclaracaoPrestacaoServico.Servico.IssRetido = 1;
            tcDeclaracaoPrestacaoServico comTributos = Rps("2", 200, Tomador("12345678909", "MG"));
            comTributos.InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins = 6;
            comTributos.InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPis = 1.3m;
            Envia(Lote(PastaTemporaria.CNPJ, simplesRetido, comTributos));

            Sdt_ProcessarpsInSDTRPS recebido = prefeitura.Prefeitura.UltimoLote.SDTRPS;
            // With the first RPS marked OptanteSimplesNacional 1 and IssRetido 1, TipoTrib becomes
            // 4, DtAdeSN is written dd/MM/yyyy and AlqIssSN_IP carries the 2 % rate.
            Assert.Equal(new[] { "4", "10/12/2026", "2,00" }, new[] { recebido.TipoTrib, recebido.DtAdeSN, recebido.AlqIssSN_IP });
            // Retained ISS moves to VlIssRet: 100 × 2 % = 2,00 with VlIss 0,00, while the second
            // RPS keeps VlIss 200 × 2 % = 4,00.
            Assert.Equal(new[] { "SIM", "0,00", "2,00" }, new[] { recebido.Reg20[0].RetFonte, recebido.Reg20[0].VlIss, recebido.Reg20[0].VlIssRet });
            Assert.Equal(new[] { "NAO", "4,00", "0,00" }, new[] { recebido.Reg20[1].RetFonte, recebido.Reg20[1].VlIss, recebido.Reg20[1].VlIssRet });
            Assert.Null(recebido.Reg20[0].Reg30);
            // Reg30 aliquots are percentages of the 200 service value, the formula of
            // FunGenericas.calculaAliquota: 6 × 100 / 200 = 3,00 and 1,3 × 100 / 200 = 0,65. An
            // RPS without tributes gets no Reg30 at all.
            Assert.Equal(new[] { "COFINS", "3,00", "6,00", "PIS", "0,65", "1,30" }, new[] {
                recebido.Reg20[1].Reg30[0].TributoSigla, recebido.Reg20[1].Reg30[0].TributoAliquota, recebido.Reg20[1].Reg30[0].TributoValor,
                recebido.Reg20[1].Reg30[1].TributoSigla, recebido.Reg20[1].Reg30[1].TributoAliquota, recebido.Reg20[1].Reg30[1].TributoValor });
            Sdt_ProcessarpsInSDTRPSReg90 reg90 = recebido.Reg90;
            // The totals are 100 + 200 = 300,00, ISS 4,00 from the non-retained RPS only, 2,00
            // retained, two Reg30 lines and 6 + 1,30 = 7,30 in tributes.
            Assert.Equal(new[] { "2", "300,00", "4,00", "2,00", "2", "7,30" }, new[] { reg90.QtdRegNormal, reg90.ValorNFS, reg90.ValorISS, reg90.ValorIssRetTom, reg90.QtdReg30, reg90.ValorTributos });
        }

        [Fact]
        public void EnviarLoteRps_tomador_consumidor_e_no_exterior()
        {
            // A null tomador is sent as CONSUMIDOR with the prestador's municipality and UF. An
            // empty document with UF EX becomes EXTERIOR without CEP. Only the identified tomador
            // takes NomeMunicipioTomador from its ComplementoRps.
            Envia(Lote(PastaTemporaria.CNPJ, Rps("1", 100, null), Rps("2", 100, Tomador("", "EX")), Rps("3", 100, Tomador("12345678909", "MG"))));

            Sdt_ProcessarpsInSDTRPSReg20Item[] recebido = prefeitura.Prefeitura.UltimoLote.SDTRPS.Reg20;
            Assert.Equal(new[] { "CONSUMIDOR", "Pirassununga", "SP" }, new[] { recebido[0].CpfCnpTom, recebido[0].MunTom, recebido[0].SiglaUFTom });
            Assert.Equal(new[] { "EXTERIOR", "EXTERIOR", "EX", null }, new[] { recebido[1].CpfCnpTom, recebido[1].MunTom, recebido[1].SiglaUFTom, recebido[1].CepTom });
            Assert.Equal(new[] { "12345678909", "Pocos de Caldas", "MG" }, new[] { recebido[2].CpfCnpTom, recebido[2].MunTom, recebido[2].SiglaUFTom });
            Assert.Equal(new string[] { null, null, "Avenida Brasil" }, new[] { recebido[0].LogLocPre, recebido[1].LogLocPre, recebido[2].LogLocPre });
            Assert.Equal(new string[] { null, null, "SP" }, new[] { recebido[0].SiglaUFLocpre, recebido[1].SiglaUFLocpre, recebido[2].SiglaUFLocpre });
        }

        [Fact]
        public void EnviarLoteRps_recusado_fica_em_lotes_para_ConsultarLoteRps()
        {
            string resposta = Envia(Lote(SEM_CHAVE, Rps("3", 100, Tomador("44555666000199", "SP"))));
            Assert.Contains("<Protocolo>A.3</Protocolo>", resposta);

            string consulta = ConsultaLote(SEM_CHAVE, "A.3");
            Assert.Contains("<Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>1</Codigo><Mensagem>Login do contribuinte nao informado</Mensagem>", consulta);
        }

        [Fact]
        public void ConsultarLoteRps_situacao_4_guarda_o_xml_da_prefeitura()
        {
            tcDeclaracaoPrestacaoServico rps = Rps("7", 100, Tomador("44555666000199", "MG"));
            // The characters &, < and > must survive the SOAP hop and the ABRASF reply, and
            // parsing the reply gives the text back unchanged.
            rps.InfDeclaracaoPrestacaoServico.Servico.Discriminacao = "Manutencao & reparo <urgente>";
            Envia(Lote(PastaTemporaria.CNPJ, rps));
            string resposta = ConsultaLote(PastaTemporaria.CNPJ, "1");

            Assert.StartsWith("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao>", resposta);
            Assert.Matches("<InfNfse><Numero>1</Numero><CodigoVerificacao>[0-9A-F]{8}</CodigoVerificacao><DataEmissao>\\d{4}-\\d\\d-\\d\\dT\\d\\d:\\d\\d:\\d\\d</DataEmissao>", resposta);
            Assert.Contains("<Uf>SP</Uf>", resposta);
            Assert.Contains("<Numero>7</Numero><Serie>A</Serie>", resposta);
            Assert.Equal("Manutencao & reparo <urgente>", XDocument.Parse(resposta).Descendants(XName.Get("Discriminacao", "http://www.abrasf.org.br/nfse.xsd")).Single().Value);
            string codigo = Regex.Match(resposta, "<CodigoVerificacao>(.*?)</").Groups[1].Value;
            Assert.Contains("<CodVernf>" + codigo + "</CodVernf>", File.ReadAllText(Path.Combine("xml_consulta", PastaTemporaria.CNPJ + "_1.xml")));

            string desconhecido = ConsultaLote(PastaTemporaria.CNPJ, "9");
            Assert.Contains("<Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>5</Codigo><Mensagem>Protocolo 9 nao encontrado</Mensagem>", desconhecido);
            Assert.Contains("<CodVernf>" + codigo + "</CodVernf>", File.ReadAllText(Path.Combine("xml_consulta", PastaTemporaria.CNPJ + "_1.xml")));
        }

        [Fact]
        public void ConsultarNfseRps_depois_da_consulta_do_lote()
        {
            Envia(Lote(PastaTemporaria.CNPJ, Rps("7", 100, Tomador("44555666000199", "SP"))));
            ConsultaLote(PastaTemporaria.CNPJ, "1");
            string resposta = "";
            var envio = new BeltaroConsultarNfseRpsEnvio
            {
                ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio
                {
                    IdentificacaoRps = new tcIdentificacaoRps { Numero = "7", Serie = "A", Tipo = 1 },
                    Prestador = new tcIdentificacaoPrestador { CpfCnpj = new tcCpfCnpj { Item = PastaTemporaria.CNPJ } }
                }
            };
            plugin.BeltaroConsultarNfseRps(envio, prefeitura.Url, null, ref resposta);

            Assert.StartsWith("<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>1</Numero>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>7</Numero><Serie>A</Serie>", resposta);
            // The reply carries the note itself, not a lot Situacao.
            Assert.DoesNotContain("Situacao", resposta);
        }

        [Fact]
        public void CancelarNfse_da_nota_consultada()
        {
            Envia(Lote(PastaTemporaria.CNPJ, Rps("7", 1234.56m, Tomador("44555666000199", "SP"))));
            ConsultaLote(PastaTemporaria.CNPJ, "1");
            string resposta = Cancela("202600000000001");

            Assert.Contains("<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>1</Numero>", resposta);
            Assert.Contains(">true</Retorno>", File.ReadAllText(Path.Combine("xml_cancelamento", PastaTemporaria.CNPJ + "_1_canc.xml")));

            Assert.Contains("<Mensagem>ID: Nota 1 ja cancelada</Mensagem>", Cancela("202600000000001"));
            Assert.Contains(">true</Retorno>", File.ReadAllText(Path.Combine("xml_cancelamento", PastaTemporaria.CNPJ + "_1_canc.xml")));
        }

        [Fact]
        public void CancelarNfse_de_nota_nunca_consultada_e_recusado_sem_chamar_a_prefeitura()
        {
            string resposta = Cancela("3");

            Assert.StartsWith("<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro ao ler conteúdo do arquivo de controle da nota.</Mensagem>", resposta);
            Assert.False(Directory.Exists("xml_cancelamento"));
        }
    }
}
