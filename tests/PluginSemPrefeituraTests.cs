/*
 * Checks plugin_conamws operations that answer locally: version and URL strings, error XML for
 * unimplemented operations, the missing-control-file reply, NFS-e number trimming and the CNPJ
 * lookup. Tests that touch files run inside a PastaTemporaria scope, whose CNPJ is the only one
 * expected to be found.
 */
using nfsecomum;
using nfsetipos;
using plugins;
using Xunit;

namespace testes
{
    /// <summary>
    /// Operacoes que respondem sem chamar o web service da prefeitura.
    /// </summary>
    public class PluginSemPrefeituraTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each Fact, so no plugin state carries between
        /// tests; results come back through ref strings.
        /// </summary>
        private readonly IPluginSolucao plugin = new plugin_conamws();

        [Fact]
        public void Versao_e_URLs()
        {
            string versao = "", producao = "", homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("11", versao);
            Assert.Equal("https://nfe.etransparencia.com.br/UF.MUNICIPIO/webservice/aws_nfe.aspx?wsdl", producao);
            Assert.Equal("https://nfehomologacao.etransparencia.com.br/UF.MUNICIPIO/webservice/aws_nfe.aspx?wsdl", homologacao);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_e_ConsultarNfse_nao_implementados()
        {
            using (new PastaTemporaria())
            {
                string sincrono = "", consulta = "";
                // Default requests and null arguments are passed because only the fixed error
                // replies are asserted.
                plugin.BeltaroEnviarLoteRpsSincrono(new BeltaroEnviarLoteRpsEnvio(), "", null, 1, 1, ref sincrono);
                plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), "", null, ref consulta);

                Assert.StartsWith("<EnviarLoteRpsSincronoResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>", sincrono);
                Assert.Contains("<Correcao></Correcao>", sincrono);
                // The two replies differ: the synchronous one has no namespace and an empty
                // Correcao, while the query one uses the ABRASF namespace and has no Correcao.
                Assert.StartsWith("<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>", consulta);
                Assert.DoesNotContain("Correcao", consulta);
                Assert.EndsWith("</ConsultarNfseFaixaResposta>", consulta);
            }
        }

        [Fact]
        public void ConsultarNfseRps_sem_arquivo_de_controle()
        {
            using (new PastaTemporaria())
            {
                var envio = new BeltaroConsultarNfseRpsEnvio
                {
                    ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio
                    {
                        IdentificacaoRps = new tcIdentificacaoRps { Numero = "7", Serie = "A", Tipo = 1 },
                        Prestador = new tcIdentificacaoPrestador { CpfCnpj = new tcCpfCnpj { Item = PastaTemporaria.CNPJ } }
                    }
                };
                string resposta = "";
                // With no control file present, the reply names the expected file as
                // CNPJ.Serie.Numero, here CNPJ.A.7, and carries no Situacao.
                plugin.BeltaroConsultarNfseRps(envio, "", null, ref resposta);

                Assert.StartsWith("<ConsultarNfseRpsResposta ", resposta);
                Assert.DoesNotContain("Situacao", resposta);
                Assert.Contains("<Mensagem>Arquivo " + PastaTemporaria.CNPJ + ".A.7 não encontrado na pasta lotes!</Mensagem>", resposta);
            }
        }

        [Fact]
        public void RetornaNumeroNfse_acima_de_11_digitos_guarda_o_que_segue_o_ano()
        {
            // The 15-digit 202400000000123 loses its first four characters and leading zeros,
            // giving 123; at 11 digits only leading zeros go, so 00000000045 gives 45.
            Assert.Equal("123", plugin_conamws.retornaNumeroNfse("202400000000123"));
            Assert.Equal("45", plugin_conamws.retornaNumeroNfse("00000000045"));
        }

        [Fact]
        public void CarregaParamNumeroNotaPrefeitura_le_a_empresa_do_cnpj()
        {
            using (new PastaTemporaria())
            {
                Assert.True(plugin_conamws.CarregaParamNumeroNotaPrefeitura(PastaTemporaria.CNPJ));
                // An unknown CNPJ and an all-zero one must both return false.
                Assert.False(plugin_conamws.CarregaParamNumeroNotaPrefeitura("99888777000166"));
                Assert.False(plugin_conamws.CarregaParamNumeroNotaPrefeitura("00000000000000"));
            }
        }
    }
}
