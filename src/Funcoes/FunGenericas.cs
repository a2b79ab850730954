using plugins;

namespace Funcoes
{
		public static class FunGenericas
		{
				/// <summary>
				/// Valor da tag no cadastro da empresa em integrador_nfse.xml; "" quando nao existe.
				/// </summary>
				public static string BuscaComplementosConfigurador(string psCnpj, string psTag)
				{
						return plugin_conamws.CarregaTagIntegrador_nfse(psCnpj, psTag);
				}

				/// <summary>
				/// Aliquota do tributo, em percentual da base de calculo; 0 quando a base e 0.
				/// </summary>
				public static decimal calculaAliquota(decimal valorBase, decimal valorTributo)
				{
						if (valorBase == 0) {
								return 0;
						}
						return valorTributo * 100 / valorBase;
				}
		}
}
