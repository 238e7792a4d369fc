/*
 * Maps a Pacotes_Bloq_Hotel row, which ties a package to a hotel, regime, service and supplier for
 * a number of days, and reads those blocks back. Per-day room counts live in
 * Pacotes_Bloqueio_Quartos, keyed by idPacoteBloqHotel. The read queries join them in, so a block
 * comes back as one row per day. Hotel and supplier names both come from pessoas, under separate
 * aliases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public class cPacote_Bloq_Hotel : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idPacoteBloqHotel { get; set; }

        [Atributo(IsFk = true)]
        public int idHotel { get; set; }

        [Atributo(IsFk = true)]
        public int idPacote { get; set; }

        [Atributo(IsFk = true)]
        public int idRegime { get; set; }

        [Atributo(IsFk = true)]
        public int idServico { get; set; }

        public int idFornecedor { get; set; }

        public int qtdias { get; set; }

        public cPacote_Bloq_Hotel()
            : base("Pacotes_Bloq_Hotel")
        {
        }

        /// <summary>
        /// A non-null transaction and its connection are stored, so statements issued through this
        /// object share the caller's transaction.
        /// </summary>
        public cPacote_Bloq_Hotel(System.Data.SqlClient.SqlTransaction ttransaction)
            : base("Pacotes_Bloq_Hotel")
        {
            if (ttransaction != null)
            {
                this.trasacao = ttransaction;
                this.conexao = ttransaction.Connection;
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns the object argument into the key. A null gives 0, and a
        /// non-numeric string throws FormatException before the query runs.
        /// </summary>
        public DataTable getBloqueio(object idPacoteBloqHotel)
        {
            // The left joins keep a block with no day rows as a single row with null day columns.
            // A block with three days yields three rows that repeat the hotel, service and
            // supplier columns.
            string txtsql = string.Format(@"   SELECT	pbh.idPacoteBloqHotel,
				                    pbh.idPacote,
				                    pbh.idhotel,		
				                    pbh.qtdias,
				                    p.dsrazao dsHotelE,
				                    pbq.dia,
				                    pbq.qtdQuartos,
				                    pbq.idbloqueioquarto,
				                    pbh.idRegime,
				                    pbh.idServico,
				                    s.dsNome servico,
                                    f.dsrazao dsFornecedorB,
                                    pbh.idfornecedor idfornecedorB
                            FROM    Pacotes_Bloq_Hotel pbh
				                    left join Pacotes_Bloqueio_Quartos  pbq ON 	pbq.idPacoteBloqHotel   = pbh.idPacoteBloqHotel
				                    left join pessoas 					p 	ON	p.idpessoa              = pbh.idHotel
				                    LEFT JOIN Servicos					s   ON	s.IdServico				= pbh.idservico
                                    LEFT JOIN pessoas                   f   on  f.idpessoa              = pbh.idfornecedor
                            WHERE	pbh.idPacoteBloqHotel	= {0}", Convert.ToInt32(idPacoteBloqHotel));

            return executaQuerySql(txtsql, true);
        }

        public DataTable getListaBloqueioHotel(object idPacote)
        {
            // Runs the Pacotes_ListaBloqueioHotel procedure for the package, passing the converted
            // id as a quoted literal. The same batch then selects the procedure's return value.
            string txtsql = string.Format(@"DECLARE	@return_value int
                            EXEC	@return_value = [dbo].[Pacotes_ListaBloqueioHotel]
                            @idPacote = '{0}'
                            SELECT	'Return Value' = @return_value", Convert.ToInt32(idPacote));

            return executaQuerySql(txtsql, true);
        }

        public DataTable encheGridBloqueio(object idpacote)
        {
            // Lists every block of a package, one row per day. reservados is qtdQuartos minus
            // quartosDisponiveis, so 10 blocked and 4 free gives 6. The inner join to Pacotes
            // drops blocks whose package row is missing, and dsOpcao is a single matching tariff
            // option taken by TOP(1).
            string txtsql = string.Format(@"SELECT	pbh.idPacoteBloqHotel,                                      
									pct.DsNome pacote,		
									p.dsrazao hotel,
									pbq.dia,
									pbq.qtdQuartos,
									pbq.quartosDisponiveis,
                                    pbq.qtdQuartos - pbq.quartosDisponiveis reservados,
				(select top(1) Pacotes_TarifaHotel.dsOpcao from Pacotes_TarifaHotel where Pacotes_TarifaHotel.idpacote = pbh.idpacote
									and Pacotes_TarifaHotel.idPacoteBloqHotel = pbh.idPacoteBloqHotel) as dsOpcao					
							FROM    Pacotes_Bloq_Hotel pbh
									join Pacotes	pct on pct.IdPacote = pbh.idPacote
									left join Pacotes_Bloqueio_Quartos  pbq on pbq.idPacoteBloqHotel = pbh.idPacoteBloqHotel
									left join pessoas p on p.idpessoa = pbh.idHotel

							WHERE	pbh.idpacote = {0} ", Convert.ToInt32(idpacote));

            return executaQuerySql(txtsql, true);
        }

        public List<Dictionary<string, string>> VerificaHotelCadastro(int idpacote, int idhotel)
        {
            // Returns every row for the package and hotel pair. An empty list means the hotel has
            // no block in that package yet.
            string txtsql = string.Format(@"
                SELECT  * 
                FROM	Pacotes_Bloq_Hotel
                WHERE	idPacote 	= {0}    AND
				        idHotel		= {1}
            ", idpacote, idhotel);

            return executaQuerySqlList(txtsql, false);
        }
    }
}
