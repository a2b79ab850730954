namespace nfsecomum
{
		public static class Rotinas
		{
				/// <summary>
				/// Resposta ABRASF para uma operacao que a prefeitura (solucao) nao oferece.
				/// </summary>
				public static string OperacaoNaoImplementada(string psOperacao)
				{
						return "<" + psOperacao + "Resposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>" +
								"<Mensagem>Operacao " + psOperacao + " nao implementada para este municipio.</Mensagem>" +
								"<Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></" + psOperacao + "Resposta>";
				}
		}
}
