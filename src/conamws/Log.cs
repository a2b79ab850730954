using System;
using System.IO;

namespace nfsecomum
{
		/// <summary>
		/// Log do integrador: cada linha vai, com data e hora, para o arquivo de log na pasta atual.
		/// </summary>
		public static class Log
		{
				private const string ARQUIVO = "integrador_nfse.log";

				public static void WriteLine(string psLinha)
				{
						File.AppendAllText(ARQUIVO, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + psLinha + Environment.NewLine);
				}
		}
}
