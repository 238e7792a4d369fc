/*
 * Maps one day of a hotel room block: how many rooms were blocked on that dia and how many are
 * still free. Each day is linked to its Pacotes_Bloq_Hotel row through idPacoteBloqHotel, and a
 * query lists the days of one block.
 */
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class cPacotes_Bloqueio_Quartos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idbloqueioquarto { get; set; }

        [Atributo(IsFk = true)]
        public int idPacoteBloqHotel { get; set; }

        public DateTime dia { get; set; }

        public string guid { get; set; }

        public int qtdQuartos { get; set; }

        public int quartosDisponiveis { get; set; }

        public cPacotes_Bloqueio_Quartos()
            : base("Pacotes_Bloqueio_Quartos")
        {
        }

        public cPacotes_Bloqueio_Quartos(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("Pacotes_Bloqueio_Quartos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        #region Funções

        public List<Dictionary<string, string>> ListaBloquioDeQuartos(int idPacoteBloqHotel)
        {
            // Returns every day row of one block as string dictionaries. guid is not selected, so
            // callers get only the id, the two counts, the block key and the day.
            string txtsql = string.Format(@"
			    SELECT	idbloqueioquarto,
				        quartosDisponiveis,
						qtdQuartos,
				        idPacoteBloqHotel,
				        dia
                FROM	Pacotes_Bloqueio_Quartos
                WHERE	idPacoteBloqHotel	= {0}
			", idPacoteBloqHotel);

            return executaQuerySqlList(txtsql, false);
        }

        #endregion
    }
}
