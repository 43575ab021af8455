/*
 * Builds one audit export by driving three parts that share one SAFT object. Gerar runs the header
 * first and returns false if it fails, then reports progress 55, builds the source documents and
 * finally the master files, whose failure also yields false. Init creates all three parts from
 * Saft, so the SAFT-taking constructor must be used before Gerar; the parameterless one hands null
 * to each part.
 */
using IntegracoesDeDados.Logica.SAFT;
using NLog;
using SIGE.Business.Data;
using System;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class AuditFile
    {
        private SAFT Saft;

        private Header _header;
        private MasterFiles _masterFiles;
        private SourceDocuments _sourcedocuments;
        private Logger Log = LogManager.GetCurrentClassLogger();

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
            _header = new Header(Saft);
            _masterFiles = new MasterFiles(Saft);
            _sourcedocuments = new SourceDocuments(Saft);
        }

        public Header Header { get { return _header; } set { _header = value; } }
        public MasterFiles MasterFiles { get { return _masterFiles; } set { _masterFiles = value; } }
        public SourceDocuments SourceDocuments { get { return _sourcedocuments; } set { _sourcedocuments = value; } }

        public Boolean Gerar(long entidadeID, DateTime inicio, DateTime fim, bool Simplificado)
        {
            Log.Debug("Processamento SAFT -> Gerar Saft header");

            if (!_header.GerarHeader(entidadeID, inicio, fim)) return false;
            Saft.ReportProgress(55, "Header gerado");


            Log.Debug("Processamento SAFT -> Gerar Saft Source");
            // Its result is not checked; only the header and master-file steps can end Gerar
            // early.
            _sourcedocuments.GerarSource();
            Log.Debug("Processamento SAFT -> Gerar Saft Master file");
            if (!_masterFiles.GerarMasterFile()) return false;
            return true;
        }
    }
}
