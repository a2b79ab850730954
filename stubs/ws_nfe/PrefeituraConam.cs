/*
 * STAND-IN do web service NFS-e CONAM / etransparência: as regras da prefeitura, com o estado em
 * memória enquanto roda (protocolos e notas de cada contribuinte, Login.CodigoContribuinte).
 * Protocolos e números de nota de cada contribuinte contam a partir de 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using nfse_conamws;

namespace stub_ws_nfe
{
    public class PrefeituraConam
    {
        private static readonly CultureInfo padraoBrasil = new CultureInfo("pt-BR");

        private class Lote
        {
            public string Contribuinte;
            public SDT_ConsultaNotasProtocoloOutXML_Notas Notas;
        }

        private int ultimoProtocolo = 0;
        private readonly Dictionary<string, Lote> protocolos = new Dictionary<string, Lote>();
        private readonly Dictionary<string, List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item>> notas = new Dictionary<string, List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item>>();

        /// <summary>O último lote recebido em PROCESSARPS, como chegou.</summary>
        public Sdt_ProcessarpsIn UltimoLote;

        public Sdt_ProcessarpsOut ProcessaRps(Sdt_ProcessarpsIn lote)
        {
            UltimoLote = lote;
            if (lote == null || lote.Login == null || string.IsNullOrEmpty(lote.Login.CodigoUsuario) || string.IsNullOrEmpty(lote.Login.CodigoContribuinte))
                return RecusaRps("1", "Login do contribuinte nao informado");

            Sdt_ProcessarpsInSDTRPSReg20Item[] reg20 = lote.SDTRPS.Reg20 ?? new Sdt_ProcessarpsInSDTRPSReg20Item[0];
            decimal valorNFS = 0;
            foreach (Sdt_ProcessarpsInSDTRPSReg20Item item in reg20)
                valorNFS += decimal.Parse(item.VlNFS, padraoBrasil);
            Sdt_ProcessarpsInSDTRPSReg90 reg90 = lote.SDTRPS.Reg90;
            if (reg90 == null || reg90.QtdRegNormal != reg20.Length.ToString())
                return RecusaRps("2", "Reg90 QtdRegNormal nao confere com os RPS do lote");
            if (decimal.Parse(reg90.ValorNFS, padraoBrasil) != valorNFS)
                return RecusaRps("3", "Reg90 ValorNFS nao confere com o valor dos RPS do lote");

            string contribuinte = lote.Login.CodigoContribuinte;
            if (!notas.ContainsKey(contribuinte))
                notas[contribuinte] = new List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item>();
            List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item> emitidas = notas[contribuinte];
            List<string> rpsDoLote = new List<string>();
            foreach (Sdt_ProcessarpsInSDTRPSReg20Item item in reg20)
            {
                int numRps = int.Parse(item.NumRps);
                if (rpsDoLote.Contains(item.SerRps + "/" + numRps) || emitidas.Exists(n => n.SerRps == item.SerRps && n.NumRps == numRps))
                    return RecusaRps("4", "RPS serie " + item.SerRps + " numero " + numRps + " ja emitido");
                rpsDoLote.Add(item.SerRps + "/" + numRps);
            }

            List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item> novas = new List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item>();
            foreach (Sdt_ProcessarpsInSDTRPSReg20Item item in reg20)
            {
                SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item nota = new SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item();
                nota.TipoNf = "NFS";
                nota.NumNf = emitidas.Count + 1;
                nota.CodVernf = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
                nota.DtHrGerNf = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                nota.NumRps = int.Parse(item.NumRps);
                nota.SerRps = item.SerRps;
                nota.VlNFS = (double)decimal.Parse(item.VlNFS, padraoBrasil);
                nota.CodSrv = item.CodSrv;
                nota.DiscrSrv = item.DiscrSrv;
                // RPS de consumidor ou de tomador no exterior: os campos ...LocPre vem vazios, vale a UF do tomador
                nota.SiglaUFLocpre = string.IsNullOrEmpty(item.SiglaUFLocpre) ? item.SiglaUFTom : item.SiglaUFLocpre;
                nota.SitNf = 1;
                emitidas.Add(nota);
                novas.Add(nota);
            }

            string protocolo = (++ultimoProtocolo).ToString();
            protocolos[protocolo] = new Lote
            {
                Contribuinte = contribuinte,
                Notas = new SDT_ConsultaNotasProtocoloOutXML_Notas { CpfCnpj = lote.SDTRPS.CPFCNPJ, Reg20 = novas.ToArray() }
            };
            return new Sdt_ProcessarpsOut { Retorno = true, Protocolo = protocolo };
        }

        public SDT_ConsultaNotasProtocoloOut ConsultaNotasProtocolo(SDT_ConsultaProtocoloIn consulta)
        {
            Lote lote;
            if (consulta == null || consulta.Protocolo == null || !protocolos.TryGetValue(consulta.Protocolo, out lote)
                || consulta.Login == null || lote.Contribuinte != consulta.Login.CodigoContribuinte)
            {
                return new SDT_ConsultaNotasProtocoloOut
                {
                    Retorno = false,
                    Messages = new[] { new SDT_ConsultaNotasProtocoloOutMessage { Id = "5", Type = 1, Description = "Protocolo " + (consulta == null ? "" : consulta.Protocolo) + " nao encontrado" } }
                };
            }
            return new SDT_ConsultaNotasProtocoloOut { Retorno = true, XML_Notas = lote.Notas };
        }

        public Sdt_RetornoCancelaNFE CancelaNota(Sdt_CancelaNFE pedido)
        {
            if (pedido == null || pedido.Nota == null || pedido.Login == null)
                return RecusaCancelamento("6", "Pedido de cancelamento nao informado");

            List<SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item> emitidas;
            SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item nota = null;
            if (pedido.Login.CodigoContribuinte != null && notas.TryGetValue(pedido.Login.CodigoContribuinte, out emitidas))
                nota = emitidas.Find(n => n.NumNf == pedido.Nota.NumeroNota);
            if (nota == null)
                return RecusaCancelamento("7", "Nota " + pedido.Nota.NumeroNota + " nao encontrada");
            if (nota.SitNf == 2)
                return RecusaCancelamento("8", "Nota " + pedido.Nota.NumeroNota + " ja cancelada");
            if (nota.SerRps != pedido.Nota.SerieRPS || nota.NumRps != pedido.Nota.NumeroRps || Math.Abs(nota.VlNFS - pedido.Nota.ValorNota) >= 0.005)
                return RecusaCancelamento("9", "RPS ou valor nao conferem com a nota " + pedido.Nota.NumeroNota);

            nota.SitNf = 2;
            nota.DataCncNf = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            nota.MotivoCncNf = pedido.Nota.MotivoCancelamento;
            return new Sdt_RetornoCancelaNFE { Retorno = true };
        }

        private static Sdt_ProcessarpsOut RecusaRps(string id, string descricao)
        {
            return new Sdt_ProcessarpsOut { Retorno = false, Messages = new[] { new Sdt_ProcessarpsOutMessage { Id = id, Type = 1, Description = descricao } } };
        }

        private static Sdt_RetornoCancelaNFE RecusaCancelamento(string id, string descricao)
        {
            return new Sdt_RetornoCancelaNFE { Retorno = false, Messages = new[] { new Sdt_RetornoCancelaNFEMessage { Id = id, Description = descricao } } };
        }
    }
}
