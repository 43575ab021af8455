using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// Utilizador de um dos tipos 1, 2, 3 retornado pelo Inovar dentro do objecto horário
    /// </summary>
    public class InovarUtilizador
    {
        /// <summary>
        /// ExternalID do utilizador.
        /// </summary>
        public string ExternalID { get; set; }

        /// <summary>
        /// Tipo de utilizador
        /// </summary>
        public InovarTipoUtilizador TipoUtilizador { get; set; }

        /// <summary>
        /// Nome próprio de um utilizador.
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Nome completo de um utilizador.
        /// </summary>
        public string NomeCompleto { get; set; }

        /// <summary>
        /// Número de processo do utilizador. Se a pessoa for funcionário será zero.
        /// </summary>
        public long Processo { get; set; }

        /// <summary>
        /// M -> Sexo Masculino
        /// F -> Sexo Feminino
        /// </summary>
        public InovarSexo Sexo { get; set; }

        /// <summary>
        /// Data de nascimento do utilizador
        /// </summary>
        public DateTime DataNascimento { get; set; }

        /// <summary>
        /// Número de contribuinte do utilizador
        /// </summary>
        public string NContribuinte { get; set; }

        /// <summary>
        /// Morada da área de residência do utilizador
        /// </summary>
        public string Morada { get; set; }

        /// <summary>
        /// Localidade da área de residência do utilizador. Pode ser um NULL ou um vazio
        /// </summary>
        public string Localidade { get; set; }

        /// <summary>
        /// Código Postal da área de residência do utilizador - Ex.: 4200
        /// </summary>
        public string CodigoPostal { get; set; }

        /// <summary>
        /// Código Postal da área de residência do utilizador. Ex.: 027
        /// </summary>
        public string CodigoPostalExtensao { get; set; }

        /// <summary>
        /// Localidade da área de residência do utilizador pelo Código Postal
        /// </summary>
        public string CodigoPostalLocalidade { get; set; }

        /// <summary>
        /// Número do BI do utilizador
        /// </summary>
        public string BI { get; set; }

        /// <summary>
        /// Data de emissão do BI do utilizador. Se não aparecer é vazio
        /// </summary>
        public DateTime BIDataEmissao { get; set; }

        /// <summary>
        /// Data de validade do BI do utilizador
        /// </summary>
        public DateTime BIDataValidade { get; set; }

        /// <summary>
        /// Localidade onde está arquivado o BI do utilizador
        /// </summary>
        public string BIArquivo { get; set; }

        /// <summary>
        /// Nacionalidade do utilizador. Se não aparecer é vazio
        /// </summary>
        public string Nacionalidade { get; set; }

        /// <summary>
        /// Naturalidade do utilizador. Se não aparecer é vazio
        /// </summary>
        public string Naturalidade { get; set; }

        /// <summary>
        /// Telemóvel do utilizador. Pode ser um NULL ou um vazio
        /// </summary>
        public string Telemovel { get; set; }

        /// <summary>
        /// Email do utilizador. Pode ser um NULL ou um vazio
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Lista de turmas do utilizador.<br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public List<InovarTurma> Turmas { get; set; }

        /// <summary>
        ///Dados do Pai do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public InovarFamiliar Pai { get; set; }

        /// <summary>
        /// Dados do Mae do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public InovarFamiliar Mae { get; set; }

        /// <summary>
        /// Dados do ee do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public InovarFamiliar EncarregadoEducacao { get; set; }

        /// <summary>
        /// ID do Escalão no SIGE do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public int IDEscalaoAse { get; set; }

        /// <summary>
        /// Descrição do Escalão do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public string EscalaoAse { get; set; }


        /// <summary>
        /// Exit permissions for a student.
        /// </summary>
        public bool SaidaLivre { get; set; }

        public bool SaidaFuros { get; set; }

        public bool SaidaUltimoTempo { get; set; }

        public bool SaidaIntervalos { get; set; }

        public bool SaidaAcompanhado { get; set; }

        /// <summary>
        /// Lunch exit permission, one flag for each weekday.
        /// </summary>
        public bool AutorizaSaidaAlmocoSeg { get; set; }

        public bool AutorizaSaidaAlmocoTer { get; set; }

        public bool AutorizaSaidaAlmocoQua { get; set; }

        public bool AutorizaSaidaAlmocoQui { get; set; }

        public bool AutorizaSaidaAlmocoSex { get; set; }

        public bool AutorizaSaidaAlmocoSab { get; set; }

        public bool AutorizaSaidaAlmocoDom { get; set; }

        /// <summary>
        /// ID do estabelecimento do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public int Estabelecimento { get; set; }

        /// <summary>
        /// Situação do Aluno <br/>
        /// Só é enviada se for para criar um utilizador tipo aluno
        /// </summary>
        public InovarSituacao SituacaoAluno { get; set; }

        /// <summary>
        /// Necessário para modelo DPCC
        /// </summary>
        public string WindowsUserName { get; set; }

        /// <summary>
        /// Tipo de BI do Aluno <br/>
        /// </summary>
        public int? TipoBI { get; set; }


        /// <summary>
        /// Número My Brivoza do Utilizador
        /// </summary>
        public string MyBrivozaID { get; set; }
    }
}
