/*
 * Pair of strings for an order reference; OriginatingON and OrderDate take no formatting or
 * checks, so callers must store them already in their final form.
 */
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using MicroIO.Core.Validation;
using MicroIO.Core.Types;
using MicroIO.Core.DataObjects;
using MicroIO.Core;
using MicroIO.Core.CommonServices;
using SIGE.Business;
using SIGE.Business.Apps;
using SIGE.Business.Data.Clientes;
using SIGE.Business.Data.Utilizadores;
using System.Net.Http;
using NLog;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class OrderReference
    {

        public string OriginatingON { get; set; }
        public string OrderDate { get; set; }


    }
}
