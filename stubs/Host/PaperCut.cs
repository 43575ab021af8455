// Stand-in for the host's library, the parts the PaperCut handlers use: the licence check (always
// refuses), the PaperCut settings (read from corConfigParam; a data object setting holds its ID), the
// sale of items on a user's account, and the enums.
using System;
using System.Collections.Generic;
using System.Linq;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Data2.Projections;
using SIGE.Business.Enums;
using SIGE.Business.Types;

namespace SIGE.Business
{
    /// <summary>The installation is unlicensed: every check refuses.</summary>
    public class LicenseChecker
    {
        public static LicenseChecker Instance { get; } = new LicenseChecker();

        public Result CheckPaperCut() => Result.Error("Unlicensed: PaperCut");
    }
}

namespace SIGE.Business.Apps
{
    public partial class ParametrosIntegracao
    {
        public bool PaperCutContaPropria => bool.TryParse(Parametros.Get(nameof(PaperCutContaPropria)), out var valor) && valor;
        public bool PaperCutSaldoIntegrado => bool.TryParse(Parametros.Get(nameof(PaperCutSaldoIntegrado)), out var valor) && valor;
        public DOUtilizadorGrupo GrupoImpressaoGratuita => long.TryParse(Parametros.Get(nameof(GrupoImpressaoGratuita)), out var id) ? App.DB2.FindByKey<DOUtilizadorGrupo>(id) : null;
        public DOProduto ProdutoImpressao => long.TryParse(Parametros.Get(nameof(ProdutoImpressao)), out var id) ? App.DB2.FindByKey<DOProduto>(id) : null;
        public string PaperCutApiToken => Parametros.Get(nameof(PaperCutApiToken));
        public string PaperCutApiAddress => Parametros.Get(nameof(PaperCutApiAddress));
        public int PaperCutApiPort => int.TryParse(Parametros.Get(nameof(PaperCutApiPort)), out var porta) ? porta : 0;
        public PaperCutTipoOrigemUtilizadores PaperCutOrigemUtilizadores => Enum.TryParse(Parametros.Get(nameof(PaperCutOrigemUtilizadores)), out PaperCutTipoOrigemUtilizadores valor) ? valor : default;
        public PaperCutTipoNumeroCartao PaperCutNumeroCartao => Enum.TryParse(Parametros.Get(nameof(PaperCutNumeroCartao)), out PaperCutTipoNumeroCartao valor) ? valor : default;
        public PaperCutTipoNumeroCartao PaperCutNumeroCartaoSecundario => Enum.TryParse(Parametros.Get(nameof(PaperCutNumeroCartaoSecundario)), out PaperCutTipoNumeroCartao valor) ? valor : default;
        public PaperCutTipoNumeroCartao PaperCutPin => Enum.TryParse(Parametros.Get(nameof(PaperCutPin)), out PaperCutTipoNumeroCartao valor) ? valor : default;
        public PaperCutTipoCampoDeLigacao PaperCutCampoDeLigacao => Enum.TryParse(Parametros.Get(nameof(PaperCutCampoDeLigacao)), out PaperCutTipoCampoDeLigacao valor) ? valor : default;
    }
}

namespace SIGE.Business.Logica.Documentos.Bases
{
    public static class DocOperations
    {
        /// <summary>Sells the items on the account: a document with one line an item and their total,
        /// which the account's balance goes down by.</summary>
        public static ResultDocumento Venda(DOUtilizadorConta conta, List<ItemVendaIV> itens, long? refTipoDocumentoSerie, string observacoes)
        {
            if (conta == null)
                return new ResultDocumento { Ok = false, Message = "DOUtilizadorConta" };
            var produtos = itens.Select(i => App.DB2.FindByKey<DOProduto>(i.id)).ToList();
            if (produtos.Contains(null))
                return new ResultDocumento { Ok = false, Message = "DOProduto" };

            var documento = new DODocumento { Data = DateTime.Now, Total = itens.Sum(i => i.price), refUtilizadorConta = conta.ID, refTipoDocumentoSerie = refTipoDocumentoSerie, Observacoes = observacoes };
            App.DB2.Insert(documento);
            documento.Descricao = "VD/" + documento.ID;
            App.DB2.Update(documento);
            for (var i = 0; i < itens.Count; i++)
                App.DB2.Insert(new DODocumentoLinha { refDocumento = documento.ID, refProduto = itens[i].id, Descricao = produtos[i].Descricao, Quantidade = itens[i].quantity, PrecoUnitario = itens[i].pricePerUnit, Total = itens[i].price });
            conta.Saldo -= documento.Total.Value;
            App.DB2.Update(conta);
            return new ResultDocumento { Ok = true, Message = "", Value = documento };
        }
    }
}

namespace SIGE.Business.Data2.Projections
{
    /// <summary>An item of a sale: the product, the line's price, the quantity and the unit price.</summary>
    public class ItemVendaIV
    {
        public long id { get; set; }
        public decimal price { get; set; }
        public decimal quantity { get; set; }
        public decimal pricePerUnit { get; set; }
    }
}

namespace SIGE.Business.Types
{
    /// <summary>The result of a document operation: the document made.</summary>
    public class ResultDocumento : Result<DODocumento> { }
}

namespace SIGE.Business.Enums
{
    public enum PaperCutTipoOrigemUtilizadores { LdapComputador, Atualizador }

    public enum PaperCutTipoNumeroCartao { NumeroAtribuido, NumeroProcesso, SerialDecimal, SerialInvertido, NumeroContribuinte }

    public enum PaperCutTipoCampoDeLigacao { LdapComputador, NumeroCartao }

    public enum UtilizadorEstados { Ativo }

    public enum CartaoEstados { Ativo }

    public enum UtilizadorContaTipos { Normal, PaperCut, AutoConsumo, SIGA }
}
