/*
 * Writes a municipal XML string to a file whose folder comes from a configuration tag read per
 * CNPJ, logging each step. The two public methods differ only in the tag name and a "_canc" suffix
 * on the note number. The private method returns false when input is blank, the tag lookup throws
 * or is blank, the folder can't be created or the write fails.
 */
using System;
using System.IO;

namespace nfsecomum
{
		public static class GravaXmlPrefeitura
		{
				public static bool GravaXmlPrefeituraConsulta(string psCnpj, string psNumeroNota, string psXml)
				{
						return GravaXmlPrefeituraDir(psCnpj, psNumeroNota, psXml, "DirXmlPrefeituraConsulta");
				}

				public static bool GravaXmlPrefeituraCancelamento(string psCnpj, string psNumeroNota, string psXml)
				{
						// The suffix keeps cancellation files apart from query files, so note "10"
						// is saved as CNPJ_10_canc.xml.
						return GravaXmlPrefeituraDir(psCnpj, psNumeroNota + "_canc", psXml, "DirXmlPrefeituraCancelamento");
				}

				private static bool GravaXmlPrefeituraDir(string psCnpj, string psNumeroNota, string psXml, string psTag)
				{
						Log.WriteLine("Verificando gravacao XML da prefeitura...");

						// Each argument must hold more than whitespace; otherwise nothing is read
						// or written.
						if (psCnpj.Trim() == "" || psNumeroNota.Trim() == "" || psXml.Trim() == "") {
								Log.WriteLine("Erro na gravacao do XML da Prefeitura: parametro de entrada invalido.");
								return false;
						}

						string diretorio = "";
						try {
								diretorio = plugins.plugin_conamws.CarregaTagIntegrador_nfse(psCnpj, psTag).Trim();
						} catch (Exception ex) {
								Log.WriteLine("Erro na gravacao do XML da Prefeitura: erro na selecao do parametro do xml do Configurador: " + psTag + " - " + ex.Message);
								return false;
						}
						// A blank tag means no folder is configured, and this exit writes no log
						// line.
						if (diretorio == "") {
								return false;
						}

						Log.WriteLine("Gravando XML da prefeitura...");

						//se o diretorio nao existe em local algum, cria
						if (!Directory.Exists(diretorio)) {
								try {
										Directory.CreateDirectory(diretorio);
								} catch (Exception ex) {
										Log.WriteLine("Erro na gravacao do XML da Prefeitura: Erro na criacao do diretorio \"" + diretorio + "\": " + ex.Message);
										return false;
								}
						}

						// For example, CNPJ "12345678000199" and note "10" give
						// 12345678000199_10.xml inside the folder.
						string arqXml = Path.Combine(diretorio, psCnpj + "_" + psNumeroNota + ".xml");
						try {
								// This constructor overwrites any existing file of the same name.
								StreamWriter sw = new StreamWriter(arqXml);
								sw.Write(psXml);
								sw.Close();
						} catch (Exception ex) {
								Log.WriteLine("Erro na gravacao do XML da Prefeitura! Arquivo: \"" + arqXml + "\"  -  " + ex.Message);
								return false;
						}

						Log.WriteLine("XML da prefeitura salvo com sucesso: " + arqXml);

						return true;
				}
		}
}
