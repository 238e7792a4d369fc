namespace tempuri.org {
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// There are no comments for TipoDeConteudo in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TipoDeConteudo", Namespace="http://tempuri.org/")]
    public enum TipoDeConteudo : int {
        
        /// <summary>
        /// There are no comments for Aereo in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Aereo = 0,
        
        /// <summary>
        /// There are no comments for Hotel in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Hotel = 1,
        
        /// <summary>
        /// There are no comments for Carro in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Carro = 2,
        
        /// <summary>
        /// There are no comments for Seguro in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Seguro = 3,
        
        /// <summary>
        /// There are no comments for Multimidia in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Multimidia = 4,
        
        /// <summary>
        /// There are no comments for Pagamento in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pagamento = 5,
        
        /// <summary>
        /// There are no comments for Validacao in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Validacao = 6,
        
        /// <summary>
        /// There are no comments for Cruzeiros in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cruzeiros = 7,
        
        /// <summary>
        /// There are no comments for Pacotes in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pacotes = 8,
        
        /// <summary>
        /// There are no comments for Rodoviario in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Rodoviario = 9,
        
        /// <summary>
        /// There are no comments for Servicos in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Servicos = 10,
        
        /// <summary>
        /// There are no comments for Seguranca in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Seguranca = 11,
        
        /// <summary>
        /// There are no comments for Helpdesk in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Helpdesk = 12,
        
        /// <summary>
        /// There are no comments for Transfer in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Transfer = 13,
        
        /// <summary>
        /// There are no comments for OP in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP = 14,
        
        /// <summary>
        /// There are no comments for Traducao in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Traducao = 15,
        
        /// <summary>
        /// There are no comments for CartaoVirtual in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CartaoVirtual = 16,
        
        /// <summary>
        /// There are no comments for HabilitarChaveAPIGoogleEspecifica in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HabilitarChaveAPIGoogleEspecifica = 17,
    }
}
