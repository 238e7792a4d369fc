/*
 * Maps the Pacotes table of packages and queries it and related tables. The queries cover a
 * package's ledger entries, a closing procedure, and active packages matched by name. Others
 * return one package row or its descriptive texts, the hotel rate rows of a package block, one
 * package item picked by locator with its commission figures, and a grid of all packages. Text and
 * object arguments pass through EscapaSql before going into quoted literals, while int arguments
 * are formatted in as numbers, and every query goes to the inherited executaQuerySql.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cPacotes : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int IdPacote { get; set; }

        public string aditivoHotel { get; set; }

        public string aditivoPacote { get; set; }

        public string descricaoCompleta { get; set; }

        public string DsNome { get; set; }

        public DateTime dtfim { get; set; }

        public DateTime dtinicio { get; set; }

        public int nativo { get; set; }

        public int nNacInt { get; set; }

        public int nSistema { get; set; }

        public int qtdias { get; set; }

        public cPacotes() : base("Pacotes") { }

        public cPacotes(System.Data.SqlClient.SqlTransaction ttransacao) : base("Pacotes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal; a null object becomes an empty
        /// string through Convert.ToString.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Lists ledger entries (lancamentos) whose idpacote is the given package, with the account
        /// name matched by idreduzido. An entry whose idreduzido has no account keeps a NULL name
        /// through the LEFT OUTER JOIN.
        /// </summary>
        public DataTable gridFecha(int idPacote)
        {
            string strsql = string.Format(@"select lan.idvenda,idpacote, idlancamento, con.idcontacontabil, dtmovimento, lan.idunidade,
                                        idreduzido , con.nmcontacontabil, dscomplemento,vlvalor, dsoperacao from lancamentos lan
                                        left outer join contascontabeis con on lan.idreduzido = con.idcontacontabil
                                        where idpacote = {0}
                                        ", idPacote);


            strsql = string.Format(strsql, idPacote);
            return executaQuerySql(strsql);
        }

        /// <summary>
        /// Calls the stored procedure Grupo_Fechamento with both ints as quoted arguments, e.g.
        /// package 12 and type 1 give [dbo].[Grupo_Fechamento] '12', '1'.
        /// </summary>
        public DataTable gridFechamento(int idPacote, int tpFechamento)
        {
            string strsql = string.Format(" [dbo].[Grupo_Fechamento] '{0}', '{1}'  ", idPacote, tpFechamento);

            strsql = string.Format(strsql, idPacote, tpFechamento);
            return executaQuerySql(strsql, false);
        }

        /// <summary>
        /// Returns id, name as label, nSistema and date range of active packages (nativo 1; NULL
        /// counts as 0) whose name contains term, sorted by label. An empty term leaves the pattern
        /// as '%%', which matches every active package.
        /// </summary>
        public DataTable listaPacotesAtivos(string term)
        {
            string strsql = @"SELECT    IdPacote, DsNome AS label, nSistema, dtfim,dtinicio
                            FROM            Pacotes
                            WHERE        (ISNULL(nativo, 0) = 1) AND (DsNome LIKE '%{0}%')
                            ORDER BY label
                          ";

            strsql = string.Format(strsql, EscapaSql(term));
            return executaQuerySql(strsql, false);
        }

        /// <summary>
        /// Fetches all columns of one package. The id is taken as object, turned into text and
        /// compared as a quoted literal, so an int 12 and a string 12 produce the same SQL.
        /// </summary>
        public DataTable getPacote(object idpacote)
        {
            string strsql = "SELECT * FROM Pacotes WHERE IdPacote = '{0}'"; 
            strsql = string.Format(strsql, EscapaSql(idpacote));
            return executaQuerySql(strsql);
        }
        
        /// <summary>
        /// Returns every rate row of one package hotel block, ordered by nOrdemPrecos.
        /// </summary>
        public DataTable getTarifasItens(object idPacoteBloqHotel)
        {
            string strsql = @"SELECT * FROM Pacotes_TarifaHotel 
                         WHERE idPacoteBloqHotel = '{0}' order by nOrdemPrecos "; 
            strsql = string.Format(strsql, EscapaSql(idPacoteBloqHotel));
            return executaQuerySql(strsql);
        }

        /// <summary>
        /// Returns the items of the given active package whose locator equals dsLocalizador
        /// regardless of case. Each is joined to its service, supplier and provider (pres), and
        /// through left joins to board, room type and destination city. Items lacking a service,
        /// supplier or provider match are dropped by the inner joins.
        /// </summary>
        public DataTable getDadosPacoteItem(int idPacote,string dsLocalizador, int idPromotor)
        {
            // Placeholders are filled as {0} idPromotor, {1} idPacote, {2} the escaped locator,
            // not in parameter order. vlcomissao is nTarifa minus nTarifaNet, and percomissao is
            // that times 100 over nTarifa as numeric(8,2); e.g. 1000 and 850 give 150 and 15.00. A
            // zero nTarifa gives 0 instead of dividing by zero. nperPromotorConsiderar is a
            // percomissao found for the promoter in perpromotor, or 0 when there is none.
            string strsql = string.Format(@"
                    SELECT	Forn.tpimposto,
				            Forn.nPerImposto,
				            Forn.idmoedacobranca,  
				            p.IdPacote, 
				            p.DsNome, 
				            p.nNacInt, 
				            p.nativo, 
				            s.IdServico, 
				            s.dsNome AS nmServico, 
				            s.dsCateg, 
				            Forn.idPessoa, 
				            Forn.dsRazao, 
				            Forn.dsfatura AS dsTipoBilhete,
				            pres.idpessoa idprestador,
				            pres.dsRazao prestador, 
				            s.nNacInt as nNacIntItem,
				            ISNULL(pi.nEmitirNaInclusao, 0) AS nEmitirNaInclusao, 
				            pi.dsLocalizador, 
				            pi.idMoeda, 
				            pi.nTarifaNet, 
				            ISNULL(pi.nTaxasBRL, 0) AS nTaxasBRL, 
				            pi.nTaxaDU,
				            pi.nTaxaEmbarque, 
				            pi.nOutrasTaxas, 
				            pi.dDataIn, 
				            pi.dDataOut, 
				            pi.dsDescricao1, 
				            pi.dsDescricao2, 
				            pi.dsDescricao3, 
				            pi.dsDescricao4, 
				            pi.dsOrigem, 
				            pi.dsDestinos,
				            pi.idBaseTarifaria, 
				            pi.nNoites, 
				            cc.idcepcidade, 
				            cc.dscidade, 
				            rh.IdRegimeHotel, 
				            rh.dsNome AS regimeHotel, 
				            tq.IdTipoQuarto, 
				            tq.dsNome AS tipoQuarto, 
				            pi.nTarifa,
				            (pi.nTarifa - pi.nTarifaNet) as vlcomissao,	
				            pi.nTaxasBRL,
				            cast( case  pi.nTarifa  when 0  then 0
					              else
					                (pi.nTarifa - pi.nTarifaNet) * 100 / pi.nTarifa 
				            end  as numeric(8,2) )as percomissao, 
				            isnull(nperComissaoRepasse,0) nperComissaoRepasse, 
				            isnull(nperPromotor,0) nperPromotor,
				            isnull(nperEmissor,0) nperEmissor, 
				            isnull((select top(1) percomissao from perpromotor where idpromotor = {0}),0) as nperPromotorConsiderar
                    FROM	Pacotes AS 	p 
				            JOIN	    Pacotes_Itens	AS pi 	ON p.IdPacote 		=	 pi.idPacote 
                            JOIN	    Servicos 		AS s 	ON pi.idServico 	= s.IdServico 
                            JOIN	    pessoas 		AS Forn ON pi.idFornecedor 	= Forn.idPessoa 
                            JOIN	    pessoas 		AS pres ON pi.idPrestador 	= pres.idPessoa 
                            LEFT JOIN 	RegimeHotel 	AS rh 	ON pi.idRegime 		= rh.IdRegimeHotel 
                            LEFT JOIN 	TipoQuartos 	AS tq 	ON pi.idTipoQuarto 	= tq.IdTipoQuarto 
                            LEFT JOIN 	cepcidades 		AS cc 	ON pi.idDestino 	= cc.idcepcidade
                    WHERE   (ISNULL(p.nativo, 0) = 1) AND 
				                    (p.IdPacote = {1}) 			AND 
				                    UPPER(pi.dsLocalizador) = UPPER('{2}')
                ", idPromotor, idPacote, EscapaSql(dsLocalizador));

            return executaQuerySql(strsql, false);
        }
                
        /// <summary>
        /// Returns the long description and the package and hotel addenda of one package, with the
        /// id compared as a quoted literal.
        /// </summary>
        public DataTable listaDescritivosPorPacotes(object idpacote)
        {
            string strsql = @"SELECT IdPacote, descricaoCompleta, aditivoPacote, aditivoHotel
                            FROM Pacotes 
                            WHERE idPacote = '{0}'
                          ";

            strsql = string.Format(strsql, EscapaSql(idpacote));
            return executaQuerySql(strsql);
        }

        /// <summary>
        /// Lists every package by name for a grid. nNacInt 0 shows as Nacional and any other value
        /// as Internacional; nativo 0 shows as Não and any other as Sim. A NULL matches no WHEN and
        /// falls to the ELSE text, so a NULL nativo reads Sim here, while listaPacotesAtivos treats
        /// it as inactive.
        /// </summary>
        public DataTable encheGridEventosDadosGerais()
        {
            string strsql = @"select   IdPacote,
                                    DsNome,
                                    case nNacInt
									        when 0	then 'Nacional'	else 'Internacional'
									    end nNacInt,                                    
                                    case nativo
									        when 0	then 'Não'	else 'Sim'
									    end nativo,
                                    dtinicio,
                                    dtfim 
                            from    pacotes order by dsNome";

            // string.Format with no arguments leaves this brace-free query unchanged.
            strsql = string.Format(strsql);
            return executaQuerySql(strsql);
        }
    }
}
