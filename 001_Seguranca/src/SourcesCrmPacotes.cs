/*
 * Reads CRM package attendance rows together with the names of their package, room type, currency,
 * occupancy and status, and looks up a person's contact data, through helpers inherited from
 * cGeradorSql. The transaction constructor makes both queries run on a caller's transaction and
 * its connection.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Seguranca
{
    public class cCrmPacotes : cGeradorSql
    {        
        public cCrmPacotes() : base("crm_pacotes") { }

        public cCrmPacotes(SqlTransaction ttransacao) : base("crm_pacotes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The default of 0, or any value not above 0, returns every attendance; a positive id adds
        /// a WHERE for that one attendance.
        /// </summary>
        public List<Dictionary<string, object>> listaCrmAtendimentoPacote(int idAtendimentoPacote=0) {
            string sql;
            // The inner join with Pacotes drops attendances whose package row is missing, while
            // the left joins keep rows lacking currency, occupancy, room type or status, with
            // nulls in those names; ISNULL turns missing amounts into 0, and dates come back as
            // dd/mm/yyyy text.
            sql = @"SELECT
								pac.idatendimento_pacote,
								idpac_eve,
								p.DsNome as Pacote,
								dsGrupoOpcao as GrupoOpcao,
								idGrupoOcupacao,
								o.dsDescricao as GrupoOcupacao,
								idGrupoTipoQuarto,
								t.dsNome as GrupoTipoQuarto,
								idMoedaGrupoOpcao,
								m.dsNome as Moeda,
								ISNULL(GrupovlVenda,0) as GrupovlVenda,
								ISNULL(nPerDescontoGV,0) as nPerDescontoGV,
								ISNULL(vlCambio,0) as vlCambio,
								idPessoa,
								tpPessoa,
								nomePessoa,
								telefone,
								celular,
								email,
								sexo,
								idComoChegou,
								idTipoAtendimento,
								idTipoTurismo,
								dsInteresse,
								idCampanha,
								convert(varchar(10), prazoRespostaCotacao, 103) as prazoRespostaCotacao,
								qtdeAdultos,
								qtdeCriancas,
								convert(varchar(10), validade, 103) as validade,
								formaPagamento,
								dsObservacao,
								cap.idstatusatendimento,
								cs.dsstatusatendimento 
							FROM crm_pacotes pac
							JOIN Pacotes p on p.IdPacote = pac.idpac_eve
							LEFT JOIN Pacotes_ValorVenda pv on pv.idPacote = pac.idpac_eve and pv.dsOpcao = pac.dsGrupoOpcao and pv.idTipoQuarto = pac.idGrupoTipoQuarto
							LEFT OUTER JOIN Moedas m on m.IdMoeda = pac.idMoedaGrupoOpcao
							LEFT OUTER JOIN OcupacaoQuartos o on o.idOcupacaoQuarto = pac.idGrupoOcupacao
							LEFT OUTER JOIN TipoQuartos t on t.IdTipoQuarto = pac.idGrupoTipoQuarto
							LEFT OUTER JOIN crm_atendimentostatus_pacote cap on cap.idatendimento_pacote = pac.idatendimento_pacote 
							LEFT OUTER JOIN crm_statusatendimento cs on cs.idstatusatendimento = cap.idstatusatendimento ";

            if (idAtendimentoPacote > 0) {
                sql += string.Format(" WHERE pac.idatendimento_pacote = {0}", idAtendimentoPacote);
            }

            return this.executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// Returns the contact columns for rows with this id, or an empty list when none exist.
        /// </summary>
        public List<Dictionary<string, object>> buscarPessoasAtendimento(int idPessoa)
        {
            string sql;
            sql = string.Format(@"SELECT idPessoa, dsCelular, dsTelefones, dsSexo, dsEmail, tppessoa FROM pessoas WHERE idPessoa = {0} ", idPessoa);
            return this.executaQuerySqlListObj(sql, false);
        }

    }
}
