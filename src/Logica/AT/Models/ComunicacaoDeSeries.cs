/*
 * Defines two models for AT series. ComunicacaoDeSeries is a grid row showing a series and its
 * communication state. SerieComunicacao holds the values for one series and copies them into a
 * DOTipoDocumentoSerieAT record. Members marked NotMapped are either computed here or set in code.
 */
using SIGE.Business.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntegracoesDeDados.Logica.AT.Models
{
    public class ComunicacaoDeSeries
    {
        public long ID { get; set; }
        public long? IDTipoDocumentoSerieAT { get; set; }

        public string TipoDocumento { get; set; }

        public string Serie { get; set; }
        public string Descricao { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public int Numerador { get; set; }
        public bool Activa { get; set; }

        [NotMapped]
        public bool Inactiva
        {
            get
            {
                return !Activa;
            }
        }

        public string CodigoFiscal { get; set; }

        [NotMapped]
        public bool ComunicacaoManual
        {
            get
            {
                return !string.IsNullOrEmpty(CodigoFiscal) && !IDTipoDocumentoSerieAT.HasValue;
            }
        }

        public string UltimoErro { get; set; }

        public string Estado { get; set; }
    }

    public class SerieComunicacao
    {
        public long refTipoDocumentoSerie { get; set; }

        public string Serie { get; set; }

        [NotMapped]
        public string TipoSerie { get; set; }

        [NotMapped]
        public string ClasseDoc { get; set; }

        /// <summary>
        /// Neither ConvertToBD nor UpdateBDModel copies TipoDoc or TipoDocAT into the database
        /// record.
        /// </summary>
        public TiposDocumento TipoDoc { get; set; }
        [NotMapped]
        public string TipoDocAT { get; set; }


        public string NumInicialSeq { get; set; }

        public DateTime DataInicioPrevUtiliz { get; set; }

        [NotMapped]
        public string NumCertSWFatur { get; set; }

        [NotMapped]
        public string MeioProcessamento { get; set; }

        /// <summary>
        /// Builds a new record from seven fields. UpdateBDModel copies the same seven onto an
        /// existing record, so a field added to one method must be added to the other.
        /// </summary>
        public SIGE.Business.Data.DOTipoDocumentoSerieAT ConvertToBD()
        {
            return new SIGE.Business.Data.DOTipoDocumentoSerieAT()
            {
                refTipoDocumentoSerie = refTipoDocumentoSerie,
                ClasseDoc = ClasseDoc,
                DataInicioPrevUtiliz = DataInicioPrevUtiliz,
                MeioProcessamento = MeioProcessamento,
                NumCertSWFatur = NumCertSWFatur,
                NumInicialSeq = NumInicialSeq,
                TipoSerie = TipoSerie,
            };
        }

        public void UpdateBDModel(SIGE.Business.Data.DOTipoDocumentoSerieAT model)
        {
            model.refTipoDocumentoSerie = refTipoDocumentoSerie;
            model.ClasseDoc = ClasseDoc;
            model.DataInicioPrevUtiliz = DataInicioPrevUtiliz;
            model.MeioProcessamento = MeioProcessamento;
            model.NumCertSWFatur = NumCertSWFatur;
            model.NumInicialSeq = NumInicialSeq;
            model.TipoSerie = TipoSerie;
        }
    }
}
