/*
 * Reads service orders from osos for two views. The first lists all orders with the hours each has
 * been open and whether that exceeds its level's limit. The second is a per-user inbox of orders
 * whose latest movement points to a stage the user is active on.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cOs : cGeradorSql
    {
        public cOs()
            : base("osos")
        {

        }
        public cOs(SqlTransaction ttransacao)
            : base("osos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// horasaberto counts the hour boundaries DATEDIFF sees since opening, so an order opened
        /// at 09:59 shows 1 at 10:01. Status is 'atrasado' only when that count is strictly above
        /// nrtempoover, so 24 hours against a limit of 24 is still 'ok'. The inner joins drop
        /// orders without a matching user or level.
        /// </summary>
        public DataTable getListaOs()
        {
            String sql = @"     SELECT idos, dstitulo,nmusuario,dthoraabertura,dsnivel,horasaberto,nrtempoover,
                                CASE   when horasaberto > nrtempoover then 'atrasado'  else 'ok'end as status
                                FROM (
                                    SELECT   osos.idos,   osos.dstitulo, usuarios.nmusuario, osos.dthoraabertura, osnivel.dsnivel, 
                                    DATEDIFF(hour, osos.dthoraabertura, GETDATE()) AS horasaberto, 
                                                      osnivel.nrtempoover
                                    FROM         osos INNER JOIN
                                                      usuarios ON osos.idusuarioabertura = usuarios.idusuario INNER JOIN
                                                      osnivel ON osos.idnivel = osnivel.idnivel)      AS TMP ";

            return executaQuerySql(sql, true);
        }


        /// <summary>
        /// The latest movement is the one with the highest idmovimentacao, and an order with no
        /// movements has a null stage and never appears. Destination user 0 matches every active
        /// user of the stage; this is the same id getUsuariosdaEtapa gives its all-users row.
        /// </summary>
        public DataTable getOsCaixadeEntrada(Int32 iduser)
        {
            String sql = @"
                        select * from(

                        (SELECT		osos.idos,   
			                        osos.dstitulo,
			                        
			                        (select top 1 idetapadestino from osmovimentacoes 
			                        where osmovimentacoes.idos = osos.idos  
			                        order by idmovimentacao desc)as etapadestino,
	                                (select top 1 idusuariodestino from osmovimentacoes 
			                          where osmovimentacoes.idos = osos.idos  
			                         order by idmovimentacao desc) as idusuariodestino
                        FROM         osos)) as tmp
                        WHERE	tmp.etapadestino  in (select idetapa from osetapausuarios where idusuario = {0} and flativo = 1)	 
                                and ( idusuariodestino = {0} or idusuariodestino = 0 )	
            ";
            // String.Format fills both {0} placeholders with iduser.
            sql = String.Format(sql, iduser);
            return executaQuerySql(sql, true);
        }
    }
}
