/*
 * EXEMPLO que faz a parte do integrador NFS-e, o programa que carrega o plug-in e que não está aqui:
 * cria plugin_conamws, chama a operação pedida por IPluginSolucao, sob a cultura pt-BR como nos
 * servidores do integrador, e imprime a resposta.
 *
 *   mono bin/Debug/net48/exemplo.exe OPERACAO [ARQUIVO] [URL]
 *
 * OPERACAO: Versao, RetornaURLs, EnviarLoteRps, EnviarLoteRpsSincrono, ConsultarLoteRps,
 * ConsultarNfseRps, ConsultarNfse ou CancelarNfse. ARQUIVO: o Beltaro...Envio da operação, como o
 * XmlSerializer o escreve. URL: o web service, o stand-in em http://127.0.0.1:8090/ se omitida.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using nfsecomum;
using nfsetipos;
using plugins;

namespace exemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("uso: mono bin/Debug/net48/exemplo.exe OPERACAO [ARQUIVO] [URL]");
                return 1;
            }
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");

            IPluginSolucao plugin = new plugin_conamws();
            string arquivo = args.Length > 1 ? args[1] : null;
            string url = args.Length > 2 ? args[2] : "http://127.0.0.1:8090/";
            string resposta = "";
            switch (args[0])
            {
                case "Versao":
                    plugin.Versao(ref resposta);
                    break;
                case "RetornaURLs":
                    string homologacao = "";
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                    resposta = "producao: " + resposta + Environment.NewLine + "homologacao: " + homologacao;
                    break;
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(arquivo), url, null, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(arquivo), url, null, ref resposta);
                    break;
                default:
                    Console.WriteLine("operacao desconhecida: " + args[0]);
                    return 1;
            }
            Console.WriteLine(resposta);
            return 0;
        }

        private static T Le<T>(string arquivo) where T : new()
        {
            if (arquivo == null)
                return new T();
            using (StreamReader leitor = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
