/*
 * Works with the monthly payroll entries in FolhaRubricasMensal. It lists entries for a month and
 * layout, with optional filters, and can run gerar_folha_mensal to generate a sheet. It lists the
 * grouped invoices already posted for a month and reads one entry by id. Lancamentos fills a
 * caller-supplied cLancamentos with one ledger entry and inserts it. Text arguments have their
 * single quotes doubled before they go into quoted literals; numbers are written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFolhaRubricasMensal : cGeradorSql
    {
        public cFolhaRubricasMensal() : base("FolhaRubricasMensal", null, "")
        {

        }

        public cFolhaRubricasMensal(SqlTransaction ttransacao) : base("FolhaRubricasMensal")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public DataTable selecionarFolha(int idUnidade, int idPessoa, object dtMesAnoFolha, object dtMesAnoAnterior, int Contabilizadas, object dsLeiout)
        {
            // Only rubrics of type 'P' or 'D' pass. Because that test sits in WHERE, entries whose
            // rubric has no match in folharubricas are dropped even though the join is outer.
            string sql = string.Format(@"select idRubricaMensal,   p.idPessoa, p.dsRazao as NomePessoa, 
    p.idunidade as idUnidade,uni.nmunidade as Unidade,  frm.idRubrica, rub.dsdescricao as Rubrica, frm.VlValor, rub.dstipo,    
    case flRatear when  0 then 'Sim' else 'Nao' end Rateio,
    frm.vlvalor,frm.dsTipoRubricaArquivo,
    rub.idContaContabil, p.idunidade,rub.dsDescricao, usu.unidadesrateiofolha
    from folharubricasmensal frm
    join pessoas p on p.idpessoa = frm.idpessoa
    left outer join unidades uni on uni.idunidade = p.idunidade
    left outer join folharubricas rub on rub.idrubrica = frm.idrubrica
    left outer join usuarios usu on usu.idpessoa = frm.idpessoa
    where (rub.dsTipo = 'P' or rub.dsTipo ='D') and frm.dMesAno = '{0}' and frm.dsLeiout = '{1}' ", Convert.ToString(dtMesAnoFolha).Replace("'", "''"), Convert.ToString(dsLeiout).Replace("'", "''"));

            // A value of 0 for the unit or the person means no filter on that field; here the unit
            // is the person's unit, p.idunidade.
            if (idUnidade != 0)
            {
                sql += string.Format(" and p.idunidade = '{0}' ", idUnidade);
            }

            if (idPessoa != 0)
            {
                sql += string.Format(" and frm.idpessoa = '{0}' ", idPessoa);
            }

            // Contabilizadas picks the invoice state: 0 keeps entries without idfatura, 1 keeps
            // entries with one, and any other value, such as 2, adds neither filter and returns
            // both.
            if(Contabilizadas == 0)
            {
                sql += $" and frm.idfatura is null ";
            }

            if(Contabilizadas == 1)
            {
                sql += $" and frm.idfatura is not null ";
            }

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns only the ids for the month and layout. Unlike selecionarFolha, the unit filter
        /// here uses the entry's own idunidade column, not the person's.
        /// </summary>
        public DataTable selecionarRegFolhaRubricaMensal(int idUnidade, int idPessoa, object dtMesAnoFolha, object dsLeiout)
        {
            string sql = string.Format(@"select idRubricaMensal from folharubricasmensal frm where frm.dMesAno = '{0}' and frm.dsLeiout = '{1}' ", Convert.ToString(dtMesAnoFolha).Replace("'", "''"), Convert.ToString(dsLeiout).Replace("'", "''"));
            
            if (idUnidade != 0)
            {
                sql += string.Format(" and frm.idunidade = '{0}' ", idUnidade);
            }

            if (idPessoa != 0)
            {
                sql += string.Format(" and frm.idpessoa = '{0}' ", idPessoa);
            }

            return executaQuerySql(sql, false);
        }

        public DataTable gerarFolhaMensal(object idUnidade,object mesAno, int Contabilizadas, object dsLeiout)
        {
            string sql = " EXEC dbo.gerar_folha_mensal '{0}', '{1}' , '{2}', '{3}' ";

            // Contabilizadas is an int, so it is formatted without escaping; the other three
            // arguments are quoted strings.
            sql = string.Format(sql, Convert.ToString(idUnidade).Replace("'", "''"), Convert.ToString(mesAno).Replace("'", "''"), Contabilizadas, Convert.ToString(dsLeiout).Replace("'", "''"));

            return executaQuerySql(sql, false);
        }

        public List<Dictionary<string, object>> gridFaturaGeradas(object idUnidade, object mesAno, object dsLeiout)
        {
            // mesAno must have at least seven characters, with two month digits and then the year
            // starting at index 3; '03/2024' gives mes 3 and ano 2024. A shorter string throws
            // ArgumentOutOfRangeException and non-digits throw FormatException.
            var mes = int.Parse(mesAno.ToString().Substring(0, 2));

            var ano = int.Parse(mesAno.ToString().Substring(3, 4));

            var leiout = Convert.ToString(dsLeiout).Replace("'", "''");

            // The layout is both echoed back as a column and used to match dsoperacaocontas.
            // Grouping returns one row per distinct invoice, unit and movement date.
            string sql = $@" select idfatagrupada,uni.idunidade,uni.nmunidade,dtmovimento,'{leiout}' as dsLeiout from lancamentos l
left outer join unidades uni on uni.idunidade = l.idunidade
where dsoperacaocontas ='{leiout}' 
and month(dtmovimento) = {mes} and year(dtmovimento) = {ano} group by
IdFatAgrupada,uni.idunidade,uni.nmunidade,dtmovimento  ";

            return executaQuerySqlListDynamic(sql);
        }

        public DataTable getById(Int32 idRubricaMensal)
        {
            // f.* and r.* both bring an idRubrica column. flRatear 0 shows as 'Sim' and any other
            // value shows as 'Não'.
            string sql = @"SELECT f.*, r.*, p.dsrazao as NomePessoa, p.idUnidade, u.nmunidade as Unidade,case when r.flRatear = 0 then 'Sim' else 'Não' end as Ratear FROM FolhaRubricasMensal f 
left outer join FolhaRubricas r on r.idrubrica = f.idRubrica
left outer join pessoas p on p.idpessoa = f.idpessoa
left outer join unidades u on u.idunidade = p.idunidade WHERE idRubricaMensal = {0}";

            sql = string.Format(sql, idRubricaMensal);

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// idempresa fills both idunidade and idempresa, and dtPagamento fills both dtmovimento and
        /// dtCompetencia. dssistemagerou is always 'N', dtinclusao is today's date as yyyy-MM-dd,
        /// and vlcampo goes to vlcambio. After the fields are set, Insert is called with the user
        /// id.
        /// </summary>
        public void Lancamentos(cLancamentos lanc, int idvenda, int idempresa, string dtPagamento, string sistema, int centrocusto, string complemento, string complementoII, decimal valor, object contacontabil, object idreduzido, int externo, int servico, decimal valormo, decimal vlcampo, string operacao, int idusuario, int idFatura)
        {
            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            lanc.addCampo("dtmovimento", dtPagamento, true);
            lanc.addCampo("dtCompetencia", dtPagamento, true);
            lanc.addCampo("dssistemagerou", 'N', true);
            lanc.addCampo("idcentrocusto", centrocusto, true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor, true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idservico", servico, true);
            lanc.addCampo("vlvalormo", valormo, true);
            lanc.addCampo("vlcambio", vlcampo, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("idFatAgrupada", idFatura, true);
            lanc.addCampo("dtinclusao", DateTime.Today.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("idusuario", idusuario, true);

            lanc.Insert(idusuario);
        }
    }
}
