using System;
using System.IO;
using Xunit;

// Os testes mudam a pasta atual (o plug-in le integrador_nfse.xml e grava lotes/ nela): um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace testes
{
    /// <summary>
    /// Pasta atual temporaria com o integrador_nfse.xml de uma empresa, como o integrador a deixa.
    /// </summary>
    public class PastaTemporaria : IDisposable
    {
        public const string CNPJ = "11222333000181";

        private readonly string pastaAnterior = Environment.CurrentDirectory;
        /// <summary>
        /// A new GUID per instance, so a folder left by an earlier run never collides with the next
        /// one.
        /// </summary>
        public readonly string Pasta = Path.Combine(Path.GetTempPath(), "conamws_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// By default only the CNPJ company has a chave and numeroNotaPrefeitura "s". The other
        /// company, 99888777000166, has neither, and the tests use it as the company without login.
        /// </summary>
        public PastaTemporaria(string tagsEmpresa = "<chave>USU1|CONTRIB1</chave><numeroNotaPrefeitura>s</numeroNotaPrefeitura>")
        {
            Directory.CreateDirectory(Pasta);
            Environment.CurrentDirectory = Pasta;
            File.WriteAllText("integrador_nfse.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><integrador>" +
                "<empresa><cnpj>99888777000166</cnpj><numeroNotaPrefeitura>n</numeroNotaPrefeitura></empresa>" +
                "<empresa><cnpj>" + CNPJ + "</cnpj>" + tagsEmpresa +
                "<DirXmlPrefeituraConsulta>xml_consulta</DirXmlPrefeituraConsulta><DirXmlPrefeituraCancelamento>xml_cancelamento</DirXmlPrefeituraCancelamento></empresa></integrador>");
        }

        public void Dispose()
        {
            // Leave the folder before deleting it, because on Windows a process's current
            // directory cannot be deleted.
            Environment.CurrentDirectory = pastaAnterior;
            Directory.Delete(Pasta, true);
        }
    }
}
