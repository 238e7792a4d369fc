/*
 * Maps the PerEmpresa table, which stores rate and fee settings per combination of company,
 * supplier, provider and service, and provides lookup queries for it. Two queries feed plain lists
 * of services and companies. Two return rule rows joined with the company unit, supplier, provider
 * and service names, either one rule by id or all of them.
 * getPerEmpresaPorIDEmprIDFornIDSerIDPrest fetches the one rule for a given combination.
 */
using System;
using System.Data;
namespace Seguranca
{
    /// <summary>
    /// The Atributo attributes tag IdPerEmpresa as the primary key and the company, supplier,
    /// provider and service ids as foreign keys; the table name PerEmpresa goes to the base class.
    /// </summary>
    public class cPerEmpresa : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int IdPerEmpresa { get; set; }
        [Atributo(IsFk = true)]
        public int IdEmpresa { get; set; }
        [Atributo(IsFk = true)]
        public int IdFornecedor { get; set; }
        [Atributo(IsFk = true)]
        public int idPrestador { get; set; }
        [Atributo(IsFk = true)]
        public int IdServico { get; set; }

        public decimal AteValorTarifa { get; set; }
        public decimal IndiceComissao { get; set; }
        public decimal IndiceRepasse { get; set; }
        public decimal OverRepasse { get; set; }
        public decimal PerEmpresa { get; set; }
        public decimal PerOver { get; set; }        
        public decimal PerOverAdic { get; set; }
        public decimal PerPromotor { get; set; }
        public decimal PerRepasse { get; set; }
        public decimal PerTaxaDu { get; set; }
        public decimal TaxaCCCF { get; set; }
        public decimal ValorTarifa { get; set; }
        public decimal ValorTaxaDu { get; set; }
        public decimal ValorTaxas { get; set; }
        public String TemTaxaDu { get; set; }


        public cPerEmpresa() : base("PerEmpresa") { }

        /// <summary>
        /// Binds the instance to the caller's transaction and its connection; a null transaction
        /// keeps the base-class defaults.
        /// </summary>
        public cPerEmpresa(System.Data.SqlClient.SqlTransaction ttransacao) : base("PerEmpresa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Every service's id and name, unordered.
        /// </summary>
        public DataTable carregaServicos()
        {
            string sql = @"
                            SELECT  idservico, dsNome
                            FROM    Servicos
                           ";
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Reads company ids and names from Empresas, while the rule queries below join the company
        /// id against Unidades.
        /// </summary>
        public DataTable carregaEmpresas()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";
            return executaQuerySql(sql, true);
        }

        public DataTable getCadastroPerEmpresa(string IdPerEmpresa)
        {
            // Inner joins drop any rule whose unit, supplier, provider or service row is missing;
            // supplier and provider both come from pessoas under two aliases, and tourcode is
            // returned though no property maps it.
            string sql = @"
                            SELECT  PEM.IdPerEmpresa , PEM.IdEmpresa, PEM.IdServico, PEM.IdFornecedor,PEM.IdPrestador, P.dsRazao AS nomefornecedor, PE.dsRazao AS nomeprestador, SE.dsNome, PEM.PerEmpresa, PEM.PerOver, PEM.PerOverAdic, PEM.IndiceComissao, PEM.PerRepasse, PEM.OverRepasse, PEM.IndiceRepasse, PEM.TemTaxaDu, PEM.AteValorTarifa, PEM.ValorTaxaDu, PEM.PerTaxaDu, PEM.TaxaCCCF, PEM.ValorTarifa, PEM.ValorTaxas, PEM.PerPromotor,
                            PEM.tourcode
                            FROM    PerEmpresa AS PEM
                            JOIN    Unidades AS u ON u.idunidade = PEM.IdEmpresa
                            JOIN    pessoas  AS P  ON PEM.IdFornecedor = P.idpessoa
                            JOIN    pessoas  AS PE  ON PEM.IdPrestador = PE.idpessoa  
                            JOIN    Servicos  AS SE  ON PEM.IdServico = SE.idservico
                            WHERE PEM.IdPerEmpresa = '{0}'
                           ";

            // IdPerEmpresa must not be null, since Replace is called on it; doubled quotes keep
            // the value inside the SQL literal.
            sql = String.Format(sql, IdPerEmpresa.Replace("'", "''"));

            return executaQuerySql(sql, true);
        }

        public DataTable listaCadastroPerEmpresa()
        {
            // Same joins with no filter, returning every rule with the unit name exposed as
            // nomeempresa.
            string sql = @"
                            SELECT  PEM.IdPerEmpresa , u.nmunidade AS nomeempresa, pem.idfornecedor, P.dsRazao AS nomefornecedor, pem.idprestador,PE.dsRazao AS nomeprestador, SE.dsNome, PEM.PerEmpresa, PEM.PerOver, PEM.PerOverAdic, PEM.IndiceComissao, PEM.PerRepasse, PEM.OverRepasse, PEM.IndiceRepasse, PEM.TemTaxaDu, PEM.AteValorTarifa, PEM.ValorTaxaDu,
                            PEM.PerTaxaDu, PEM.TaxaCCCF, PEM.ValorTarifa, PEM.ValorTaxas, PEM.PerPromotor,PEM.tourcode
                            FROM    PerEmpresa AS PEM
                            JOIN    Unidades AS u ON u.idunidade = PEM.IdEmpresa
                            JOIN    pessoas  AS P  ON PEM.IdFornecedor = P.idpessoa
                            JOIN    pessoas  AS PE  ON PEM.IdPrestador = PE.idpessoa  
                            JOIN    Servicos  AS SE  ON PEM.IdServico = SE.idservico

                           ";

            sql = String.Format(sql);

            return executaQuerySql(sql, true);
        }

        public DataTable getPerEmpresaPorIDEmprIDFornIDSerIDPrest(int idEmpresa, int idFornecedor, int idServico,int idPrestador)
        {
            // A provider id of 0 falls back to the supplier, so the arguments (1, 7, 3, 0) search
            // for idprestador 7, matching rules where the supplier is its own provider.
            if(idPrestador == 0){
                idPrestador = idFornecedor;
            }
            // The four integer ids are formatted straight into the SQL, and TOP(1) returns at most
            // one row; with no ORDER BY, which duplicate comes back is not fixed.
            string sql = String.Format(@"
                            SELECT top(1) idempresa, idprestador, IdFornecedor, idservico,
                            perempresa, perover, TaxaCCCF, perrepasse, OverRepasse 
                            FROM PerEmpresa
                            WHERE IdEmpresa = {0}
                            AND IdFornecedor = {1}
                            AND IdServico = {2}
                            AND idprestador = {3}
                           ", idEmpresa,idFornecedor, idServico,idPrestador);

            sql = String.Format(sql);

            return executaQuerySql(sql, false);
        }
    }
}
