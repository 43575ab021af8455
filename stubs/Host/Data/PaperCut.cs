// Stand-in for the host's data objects that the PaperCut handlers use: the user with the lookups,
// balances, credit limit, groups, cards and SIGA wallet the service reads; the user's accounts
// (normal, PaperCut, self-consumption, SIGA), each holding its balance; the sale document's line;
// a run of a task and its log lines.
using System;
using System.Collections.Generic;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    public partial class DOUtilizador
    {
        public string NomeCompleto { get; set; }
        public string WindowsUserName { get; set; }
        public string EmailUtilizador { get; set; }
        public string CardNumber { get; set; }
        public string NContribuinte { get; set; }
        public long? Processo { get; set; }
        public DateTime? DataNascimento { get; set; }
        public decimal? LimiteCredito { get; set; }
        public UtilizadorEstados? Estado { get; set; }
        /// <summary>Last update of the row.</summary>
        public DateTime? UPD { get; set; }

        public static DOUtilizador GetByWindowsUserName(string windowsUserName) =>
            App.DB2.Query<DOUtilizador>().Where("tblUtilizador.WindowsUserName = @windowsUserName").Parameters(new { windowsUserName }).FirstOrDefault();

        public static DOUtilizador GetByProcesso(long processo) =>
            App.DB2.Query<DOUtilizador>().Where("tblUtilizador.Processo = @processo").Parameters(new { processo }).FirstOrDefault();

        /// <summary>The user holding the active card of that number.</summary>
        public static DOUtilizador GetUtilizadorActivoByCartao(long numero) =>
            App.DB2.Query<DOUtilizador>()
                .InnerJoin<DOCartao>("tblCartao.refUtilizador = tblUtilizador.ID")
                .Where("tblCartao.Estado = @ativo AND CAST(tblCartao.Serial AS INTEGER) = @numero")
                .Parameters(new { ativo = CartaoEstados.Ativo, numero })
                .FirstOrDefault();

        public static BaseQuery<DOUtilizador> GetUtilizadoresActivos() =>
            App.DB2.Query<DOUtilizador>().Where("tblUtilizador.Estado = @ativo").Parameters(new { ativo = UtilizadorEstados.Ativo });

        /// <summary>The user's active cards.</summary>
        public IEnumerable<DOCartao> Cartoes =>
            App.DB2.Query<DOCartao>().Where("refUtilizador = @ID AND Estado = @ativo").Parameters(new { ID, ativo = CartaoEstados.Ativo }).ToList();

        public IEnumerable<DOUtilizadorGrupo> Grupos =>
            App.DB2.Query<DOUtilizadorGrupo>()
                .InnerJoin<DOUtilizadorGrupos>("tblUtilizadorGrupos.refUtilizadorGrupo = tblUtilizadorGrupo.ID")
                .Where("tblUtilizadorGrupos.refUtilizador = @ID").Parameters(new { ID })
                .ToList();

        public DOSIGAUtilizador SIGA =>
            App.DB2.Query<DOSIGAUtilizador>().Where("refUtilizador = @ID").Parameters(new { ID }).FirstOrDefault();

        public bool TemWalletSIGA() => SIGA?.TemWallet == true;

        private DOUtilizadorConta Conta(UtilizadorContaTipos tipo) =>
            App.DB2.Query<DOUtilizadorConta>().Where("refUtilizador = @ID AND Tipo = @tipo").Parameters(new { ID, tipo }).FirstOrDefault();

        private DOUtilizadorConta CriarConta(UtilizadorContaTipos tipo)
        {
            var conta = new DOUtilizadorConta { refUtilizador = ID, Tipo = tipo, Saldo = 0 };
            App.DB2.Insert(conta);
            return conta;
        }

        public DOUtilizadorConta GetUtilizadorContaNormal() => Conta(UtilizadorContaTipos.Normal);

        public DOUtilizadorConta GetUtilizadorContaPaperCut() => Conta(UtilizadorContaTipos.PaperCut);

        public DOUtilizadorConta GetUtilizadorContaAutoConsumo() => Conta(UtilizadorContaTipos.AutoConsumo);

        /// <summary>The plan of the self-consumption account, or null when the user has none.</summary>
        public UtilizadorContaPlano GetContaAutoconsumo() => GetUtilizadorContaAutoConsumo()?.Plano;

        public decimal GetSaldoNormal() => GetUtilizadorContaNormal()?.Saldo ?? 0;

        public decimal GetSaldoPaperCut() => GetUtilizadorContaPaperCut()?.Saldo ?? 0;

        public void CriarContaPaperCut()
        {
            if (GetUtilizadorContaPaperCut() == null)
                CriarConta(UtilizadorContaTipos.PaperCut);
        }

        /// <summary>The account that spends the SIGA wallet, created on first use; only for a user linked to SIGA.</summary>
        public Result<DOUtilizadorConta> CriarContaSIGASeNaoExistir()
        {
            if (SIGA == null)
                return Result<DOUtilizadorConta>.Error("SIGA");
            return Result<DOUtilizadorConta>.NewOk(Conta(UtilizadorContaTipos.SIGA) ?? CriarConta(UtilizadorContaTipos.SIGA), "");
        }
    }

    /// <summary>A user's current account; its balance goes down by each sale charged to it.</summary>
    [Table("tblUtilizadorConta")]
    public partial class DOUtilizadorConta
    {
        public long ID { get; set; }
        public long refUtilizador { get; set; }
        public UtilizadorContaTipos Tipo { get; set; }
        public decimal Saldo { get; set; }

        public UtilizadorContaPlano Plano => new UtilizadorContaPlano(this);
    }

    /// <summary>The plan of an account: what its balance allows.</summary>
    public class UtilizadorContaPlano
    {
        private readonly DOUtilizadorConta conta;

        public UtilizadorContaPlano(DOUtilizadorConta conta) { this.conta = conta; }

        public decimal GetSaldo() => conta.Saldo;
    }

    /// <summary>A user's link to SIGA: the wallet balance SIGA last reported.</summary>
    [Table("tblSIGAUtilizador")]
    public partial class DOSIGAUtilizador
    {
        public long ID { get; set; }
        public long refUtilizador { get; set; }
        public decimal Saldo { get; set; }
        public bool TemWallet { get; set; }

        /// <summary>The wallet balance less what was charged since to the user's SIGA account.</summary>
        public decimal GetSaldoCalculado() =>
            Saldo + (App.DB2.Query<DOUtilizadorConta>().Where("refUtilizador = @refUtilizador AND Tipo = @tipo")
                .Parameters(new { refUtilizador, tipo = UtilizadorContaTipos.SIGA }).FirstOrDefault()?.Saldo ?? 0);
    }

    [Table("tblCartao")]
    public partial class DOCartao
    {
        public long ID { get; set; }
        public long refUtilizador { get; set; }
        public string Serial { get; set; }
        public CartaoEstados Estado { get; set; }
    }

    /// <summary>A user's membership of a group.</summary>
    [Table("tblUtilizadorGrupos")]
    public partial class DOUtilizadorGrupos
    {
        public long ID { get; set; }
        public long refUtilizador { get; set; }
        public long refUtilizadorGrupo { get; set; }
    }

    public partial class DOProduto
    {
        public string Descricao { get; set; }
    }

    public partial class DODocumento
    {
        public decimal? Total { get; set; }
        public long? refUtilizadorConta { get; set; }
        public string Observacoes { get; set; }
    }

    [Table("tblDocumentoLinha")]
    public partial class DODocumentoLinha
    {
        [Key("DocumentoLinhaID")]
        public long ID { get; set; }
        public long refDocumento { get; set; }
        public long refProduto { get; set; }
        public string Descricao { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrecoUnitario { get; set; }
        public decimal Total { get; set; }
    }

    public partial class DOScheduleTaskExecutions
    {
        /// <summary>Starts a run of the task of that key (the task is created when the key is unknown).</summary>
        public static DOScheduleTaskExecutions NewExecutionByChave(string chave)
        {
            var execution = new DOScheduleTaskExecutions { refScheduleTasks = DOScheduleTasks.GetOrCreateByChave(chave).ID, Data = DateTime.Now };
            App.DB2.Insert(execution);
            return execution;
        }

        public void NewLog(string mensagem, string titulo, ScheduleLogTipo tipo) =>
            App.DB2.Insert(new DOScheduleLog { refScheduleTasks = refScheduleTasks, refScheduleTaskExecutions = ID, Data = DateTime.Now, Titulo = titulo, Mensagem = mensagem, Tipo = tipo });
    }
}
