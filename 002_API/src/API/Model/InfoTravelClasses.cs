/*
 * Fills in an item from a template item: it gives the item the next sequence number, copies the
 * supplier, service, provider, route, currency, exchange-rate and payment fields from the
 * template, then passes the item and passengers to AdicionarPax with the type "AEREO".
 */
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// The aereos argument is changed in place and returned as the same instance, and
        /// sequenciaItens is passed by ref so the caller's counter moves forward.
        /// </summary>
        private static VendaItensEmissivo AdicionarItemINF(VendaItensEmissivo _Aereos, VendaItensEmissivo aereos, ref int sequenciaItens, List<Name> paxs)
        {
            // Pre-increment: a counter of 5 gives this item 6 and leaves the caller's counter at
            // 6.
            aereos.IDSEQITENS = ++sequenciaItens;
            aereos.DVENCIMENTOFORNECEDOR = _Aereos.DVENCIMENTOFORNECEDOR;
            aereos.IDFORNECEDOR = _Aereos.IDFORNECEDOR;
            aereos.IDSERVICO = _Aereos.IDSERVICO;
            aereos.IDPRESTADOR = _Aereos.IDPRESTADOR;
            aereos.DSNOMEPRESTADOR = _Aereos.DSNOMEPRESTADOR;
            aereos.DSLOCALIZADORHOTEL = _Aereos.DSLOCALIZADORHOTEL;
            aereos.DDATAEMISSAOITEM = _Aereos.DDATAEMISSAOITEM;
            aereos.DSORIGEM = _Aereos.DSORIGEM;
            aereos.DSDESTINOS = _Aereos.DSDESTINOS;
            aereos.DSDESCRICAO1 = _Aereos.DSDESCRICAO1;
            aereos.IDMOEDA = _Aereos.IDMOEDA;
            aereos.IDMOEDACOB = _Aereos.IDMOEDACOB;
            aereos.NCAMBIOCLIENTE = _Aereos.NCAMBIOCLIENTE;
            aereos.NCAMBIOFORNECEDOR = _Aereos.NCAMBIOFORNECEDOR;
            aereos.NFORMAPAGAMENTO = _Aereos.NFORMAPAGAMENTO;
            aereos.NFORMALANCAMENTO = _Aereos.NFORMALANCAMENTO;
            aereos.NIMPORTADORVENDA = _Aereos.NIMPORTADORVENDA;

            // AdicionarPax runs after every copied field has been set on the item.
            AdicionarPax(paxs, aereos, "AEREO");
            return aereos;
        }
    }
}
