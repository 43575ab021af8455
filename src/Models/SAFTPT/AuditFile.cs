/*
 * Drives SAF-T generation by owning one Header, MasterFiles and SourceDocuments, each built in
 * Init with the same SAFT instance. Gerar fills them in a fixed order: the header first, then the
 * source documents, then the master files, reporting progress 55 to the SAFT object once the
 * header is done. It returns false when the header or master file step reports failure; exceptions
 * thrown by those steps are not caught here and reach the caller.
 */
using IntegracoesDeDados.Logica.SAFT;
using NLog;
using SIGE.Business.Data;
using System;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class AuditFile
    {
        private SAFT Saft;
        private Header _header;
        private MasterFiles _masterFiles;
        private SourceDocuments _sourcedocuments;
        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Leaves Saft null, so Gerar would fail at Saft.ReportProgress; build with the SAFT
        /// overload before generating.
        /// </summary>
        public AuditFile()
        {
            Init();
        }

        public AuditFile(SAFT saft)
        {
            Saft = saft;
            Init();
        }

        private void Init()
        {
            this._header = new Header(Saft);
            this._masterFiles = new MasterFiles(Saft);
            this._sourcedocuments = new SourceDocuments(Saft);
        }

        public Header Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public MasterFiles MasterFiles
        {
            get { return _masterFiles; }
            set { _masterFiles = value; }
        }

        public SourceDocuments SourceDocuments
        {
            get { return _sourcedocuments; }
            set { _sourcedocuments = value; }
        }

        /// <summary>
        /// Gera o xml do SAFT.
        /// </summary>
        /// <param name="entidadeID"></param>
        /// <param name="inicio"></param>
        /// <param name="fim"></param>
        /// <returns></returns>
        public bool Gerar(long entidadeID, DateTime inicio, DateTime fim, bool Simplificado)
        {
            Log.Debug("Processamento SAFT -> Gerar Saft header");

            if (!this._header.GerarHeader(entidadeID, inicio, fim))
                return false;

            Log.Debug("Processamento SAFT -> Header gerado");

            Saft.ReportProgress(55, "Header gerado");

            Log.Debug("Processamento SAFT -> Gerar Saft Source");
            // Its return value is not checked, so only header and master file failures make Gerar
            // return false.
            this._sourcedocuments.GerarSource();

            Log.Debug("Processamento SAFT -> Gerar Saft Master file");
            if (!this._masterFiles.GerarMasterFile(Simplificado))
                return false;

            return true;
        }

    }
}
