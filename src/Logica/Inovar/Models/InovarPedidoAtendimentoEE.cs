/*
 * Holds one request record with its date, time and room, the EE's name and NIF, the student's ids,
 * process, year and class, a list of names and a QR code string. NomesDT starts as an empty list
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class InovarPedidoAtendimentoEE
    {
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public string NomeEE { get; set; }
        public string NifEE { get; set; }
        public string Hora { get; set; }
        public string Sala { get; set; }
        public int IdAluno { get; set; }
        public int IdMatricula { get; set; }
        public string NomeAluno { get; set; }
        public string Processo { get; set; }
        public string Ano { get; set; }
        public string Turma { get; set; }
        public List<string> NomesDT { get; set; } = new List<string>();
        public string QRCode { get; set; }
    }
}
