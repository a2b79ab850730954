/*
 * STAND-IN do web service NFS-e CONAM / etransparência (aws_nfe.aspx), que não se alcança daqui:
 * serve em 127.0.0.1 as três operações que o plug-in chama. Não é o serviço da prefeitura.
 */
using System;
using System.Threading;

namespace stub_ws_nfe
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8090;
            ServidorWsNfe servidor = new ServidorWsNfe(porta);
            Console.WriteLine("ws_nfe: stand-in do web service CONAM / etransparencia (aws_nfe.aspx), nao e o servico da prefeitura.");
            Console.WriteLine("ws_nfe: PROCESSARPS, CONSULTANOTASPROTOCOLO e CANCELANOTAELETRONICA em " + servidor.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
