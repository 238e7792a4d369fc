/*
 * Looks up person records through the Seguranca data classes: consultants by email, commercial
 * contacts and clients by document and email, a promoter's group id, and hotel suppliers. Each
 * lookup returns a field dictionary. When a lookup comes back empty, the consultant, commercial
 * and client searches return the record that Integrador.PegarDadoIntegrador gives for
 * "emissornaolocalizado". For "OMNIBEES", the hotel supplier is resolved from the booking locator.
 * That path runs inside one cVendaItensEmissivo transaction: it reads existing data, may insert a
 * new supplier, then closes the transaction with fechaTransacao.
 */
using static API.Model.InfoTravel;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Model
{
    public static class Pessoas
    {
        public static Dictionary<string, object> BuscarDadosDoConsultor(Attendant usuario)
        {
            Dictionary<string, object> resposta = new Dictionary<string, object>();
            // The using block disposes the data object before the result is checked, so only the
            // returned dictionary is used afterwards.
            using (cUsuario USUARIO = new cUsuario())
            {
                resposta = USUARIO.PegarDadosEmissor(usuario.email , 1);
            }

            // An empty dictionary means the attendant's email matched nothing, so the generic
            // not-found record is returned instead.
            if (resposta.Any())
            {
               return resposta;
            }
            else
            {
                resposta = Integrador.PegarDadoIntegrador("emissornaolocalizado");
            }
            
            return resposta;
        }

        public static Dictionary<string, object> BuscarDadosComercial(string documento, string email)
        {
            Dictionary<string, object> resposta = new Dictionary<string, object>();

            using (cPessoas pessoas = new cPessoas())
            {
                resposta = pessoas.BuscarDadosComercial(documento, email);

                if (resposta.Any())
                {
                    return resposta;
                }
                else
                {
                    resposta = Integrador.PegarDadoIntegrador("emissornaolocalizado");
                }
            }

            return resposta;
        }

        public static Dictionary<string, object> BuscarDadosCliente(string documento, string email)
        {
            Dictionary<string, object> resposta = new Dictionary<string, object>();

            using (cPessoas pessoas = new cPessoas())
            {
                resposta = pessoas.BuscarDadosCliente(documento, email);

                if (resposta.Any())
                {
                    return resposta;
                }
                else
                {
                    resposta = Integrador.PegarDadoIntegrador("emissornaolocalizado");
                }
            }

            return resposta;
        }
        public static int BuscarDadosPromotor(Dictionary<string, object> cliente)
        {
            int idAgregador = 0;
            using (cPessoas pessoas = new cPessoas())
            {
                pessoas.addWhere("idPessoa", cliente["Id"]);
                pessoas.Carregar();
                // The column is read as a string first, so a null or empty idAgrupador yields 0
                // instead of being converted to an int.
                idAgregador = !string.IsNullOrEmpty((string)pessoas.getValorAsString("idAgrupador")) ? pessoas.getValorAsInt("idAgrupador") : 0;
            }
            // Returns the group id when it is positive, otherwise the client's own id. For
            // example, idAgrupador 57 gives 57, and an empty column gives cliente["Id"].
            // cliente["Id"] must hold a boxed int, or the cast throws.
            return idAgregador > 0 ? idAgregador : (int)cliente["Id"];
        }

        public static Dictionary<string, object> BuscarDadosFornecedorHotel(string integrador, Booking Hotel, string localizador, Dictionary<string, Dictionary<string, object>> ServicosPadroes)
        {
            Dictionary<string, object> hotel = new Dictionary<string, object>();
            // Only "OMNIBEES" is resolved per booking through the locator; any other integrator
            // gets the record stored under its own name.
            hotel = integrador == "OMNIBEES" ? BuscarFornecedorHotelPorLoc(integrador, Hotel, localizador) : Integrador.PegarDadoIntegrador(integrador);

            if (!hotel.Any())
            {
                // This line runs only when the lookup is empty, and then ServicosPadroes must
                // contain a "Hotel" entry or the indexer throws KeyNotFoundException.
                hotel = ServicosPadroes["Hotel"];
            }
            return hotel;
        }

        private static Dictionary<string, object> BuscarFornecedorHotelPorLoc(string integrador, Booking Hotel, string localizador)
        {
            // The locator must contain a hyphen. The second segment is the code, so "ABC-123-X"
            // gives "123". A locator without a hyphen throws IndexOutOfRangeException.
            var loc = localizador.Split('-')[1];
            int idFornecedor = 0;
            Dictionary <string, object> HotelMapeado = new Dictionary <string, object>();
            using (cVendaItensEmissivo Venda = new cVendaItensEmissivo())
            {
                Dictionary<string, object> HotelPorLoc = Venda.BuscarFornecedorHotelPorLoc(loc, false);

				// The lookup order is sale items by code first, then people by CodigoOmnibees, and
				// only then an insert of a new supplier.
				if (!HotelPorLoc.Any())
				{
					// The person object shares Venda.trasacao, so the read, the possible insert
					// and the final lookup all run in one transaction.
					cPessoas pessoa = new Seguranca.cPessoas(Venda.trasacao);
					pessoa.addWhere("CodigoOmnibees", loc);
					pessoa.Carregar();

					if (pessoa.temregistro)
					{
						idFornecedor = pessoa.getValorAsInt("idpessoa");
					}
					else
					{
						pessoa.AllClean();

						pessoa.dsRazao = Hotel.provider.name;
						pessoa.dsEndereco = Hotel.provider.address.address;
						pessoa.tppessoa = "PJ";
						pessoa.idCategoria = "HOT";
                        pessoa.CodigoOmnibees = loc;
						pessoa.idEmpresa = 1;
						pessoa.idunidade = 1;

						pessoa.InsertObj(1, true);
						// The id of the newly inserted supplier is taken from chave after
						// InsertObj.
						idFornecedor = pessoa.chave;
					}
				}
				else
				{
					idFornecedor = (int)HotelPorLoc["Id"];
				}

				// "fornecedornaolocalizadoHotel" is the key passed to BuscarFornecedorHotel along
				// with the resolved supplier id.
				HotelMapeado = new cPessoas(Venda.trasacao).BuscarFornecedorHotel(idFornecedor, "fornecedornaolocalizadoHotel");
                // The transaction is closed before the using block disposes Venda, after the final
                // read.
                Venda.fechaTransacao();
            }
            return HotelMapeado;
            
        }
    }
}
