/*
 * Plain classes with public fields that XmlSerializer maps to and from XML, with each field
 * becoming a child element of the same name. The example program reads one Beltaro…Envio per
 * operation from a file and hands it to the plug-in. Each envelope wraps an ABRASF request, and
 * the lote envelope also carries integrator complements. Value-type fields (dates, numbers, sbyte
 * codes) keep their default value when their element is absent, while reference fields stay null.
 */
using System;
using System.Xml.Serialization;

/*
 * Tipos ABRASF 2.0 (nfse.xsd) e envelopes do integrador (Beltaro...Envio, complementos),
 * somente com os membros que o plug-in usa.
 */
namespace nfsetipos
{
    /// <summary>
    /// Both EnviarLoteRps and EnviarLoteRpsSincrono in the example deserialize a file into this
    /// envelope.
    /// </summary>
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoLote ComplementoLote;
        /// <summary>
        /// Each complement carries its own IdentificacaoRps next to the tomador's municipality
        /// name, so a complement is tied to an RPS by its number, serie and tipo rather than by
        /// array position.
        /// </summary>
        public tcComplementoRps[] ComplementoRps;
    }

    public class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
        public string NomeMunicipioPrestador;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public class tcComplementoRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string NomeMunicipioTomador;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        /// <summary>
        /// Unlike every other field here, versao is read and written as an attribute of the LoteRps
        /// element rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string versao;
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// With no XmlElement attribute to rename it, the document element for this value is
        /// literally named Item.
        /// </summary>
        public string Item;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// XmlSerializer reads DateTime in xs:dateTime form, so a missing Competencia becomes
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcDadosTomador Tomador;
        /// <summary>
        /// An sbyte maps to xs:byte, so values outside -128 to 127 make deserialization fail.
        /// </summary>
        public sbyte OptanteSimplesNacional;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public string ItemListaServico;
        public string Discriminacao;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal ValorIss;
        /// <summary>
        /// XmlSerializer parses decimals culture-invariantly, so "12.50" reads as 12.5 even under
        /// the pt-BR culture the example sets.
        /// </summary>
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
        public decimal DescontoCondicionado;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public string Uf;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    /// <summary>
    /// With no members, reading a file into this class keeps no data, and the root element name
    /// must still match.
    /// </summary>
    public class BeltaroConsultarNfseEnvio
    {
    }

    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// An int field, so an absent CodigoMunicipio deserializes as 0.
        /// </summary>
        public int CodigoMunicipio;
    }
}
