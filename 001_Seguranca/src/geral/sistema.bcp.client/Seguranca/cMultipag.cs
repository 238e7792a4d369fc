namespace Seguranca
{
    /// <summary>
    /// Holds the codes for the payment remittance layout. The enum numbers are written as field
    /// values, so changing one changes the file.
    /// </summary>
    public class cMultipag : cGeradorSql
    {
        public cMultipag() { }

        #region Enums
        public enum CodigoCamaraCentralizadora
        {
            /// <summary>
            /// Tranferência Eletrônica Disponível.
            /// </summary>
            TED = 18,
            /// <summary>
            /// Tranferência Identificada.
            /// </summary>
            DOC = 700,
            /// <summary>
            /// Pagamentos Instantâneos.
            /// <br />Valores não devem ser preenchidos no arquivo de remessa.
            /// </summary>
            PIX = 9,
        }
        public enum CodigoInstrucaoMovimento
        {
            INC_registro_detalhe_liberado = 0,
            ALT_pagamento_desautoriza = 5,
            ALT_pagamento_autoriza = 6,
            INC_registro_detalhe_bloqueado = 9,
        }
        public enum CodigoRemessaRetorno
        {
            REMESSA = 1,
            RETORNO = 2,
        }
        public enum ComplementoTipoServico
        {
            CreditoConta = 1,
            PagtoFornecedor = 7,
        }
        public enum FormaLancamento
        {
            /// <summary>
            /// 01 and 03 are plain int literals equal to 1 and 3. Any zero padding in the output
            /// must come from the formatting code.
            /// </summary>
            CreditoEmConta = 01,
            DOCTED = 03,
            TituloProprioBanco = 30,
            TituloOutrosBancos = 31,
            TED_MesmaTitularidade = 41,
            TED_OutraTitularidade = 43,
            PIX_Transferencia = 45,
            DebitoEmConta = 50,
        }
        /// <summary>
        /// Values 1 to 5 identify the key type; their order here is the order of the codes.
        /// </summary>
        public enum TipoChavePix
        {
            Celular = 1,
            Email = 2,
            CPF_CNPJ = 3,
            Aleatoria = 4,
            ContaBancaria = 5
        }
        public enum TipoInscricaoEmpresa
        {
            ISENTO = 0,
            CPF = 1,
            CNPJ = 2,
        }
        public enum TipoMovimento
        {
            INCLUSAO = 0,
            CONSULTA = 1,
            ESTORNO = 3,
            ALTERACAO = 5,
            LIQUIDACAO = 7,
            EXCLUSAO = 9,
        }
        public enum TipoRegistro
        {
            /// <summary>
            /// somente no arquivo Remessa / adireçăo e configuraçăo da remessa
            /// </summary>
            header_arquivo = 0,
            /// <summary>
            /// somente no arquivo Remessa / iniciar o lote
            /// </summary>
            header_lote = 1,
            /// <summary>
            /// somente no arquivo retorno / rastreamento da instruçăo. para todos os lotes no arquivo
            /// </summary>
            registros_iniciais_lote = 2,
            /// <summary>
            /// remessa e retorno (Até 500 por lote)
            /// </summary>
            detalhes = 3,
            /// <summary>
            /// somente no arquivo retorno / rastreamento da instruçăo. para todos os lotes no arquivo
            /// </summary>
            registros_finais_lote = 4,
            /// <summary>
            /// somente no arquivo Remessa / finalizar o lote
            /// </summary>
            trailer_lote = 5,
            /// <summary>
            /// somente no arquivo Remessa / finalizar arquivo
            /// </summary>
            trailer_arquivo = 9,
        }
        public enum TipoServico
        {
            PagamentoFornecedor = 20,
            PagamentoContasTributosImpostos = 22,
        }
        #endregion Enums

        /// <summary>
        /// Segment codes are single letters compared as strings.
        /// </summary>
        public static readonly string segmentoA = "A";
        public static readonly string segmentoB = "B";
        public static readonly string segmentoJ = "J";
        public static readonly string segmentoO = "O";
        public static readonly string segmentoN = "N";
        /// <summary>
        /// Kept as a string so it can be written into the file without numeric formatting.
        /// </summary>
        public static readonly string codigoMoeda = "9";
    }
}
