[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
public partial class ListaVendas2RequestBody {
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public string sUsuario;
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
    public string sPassword;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
    public System.DateTime dInicio;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
    public System.DateTime dFim;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
    public int iSistema;
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
    public string sLocalizador;
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
    public string sBilhete;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=7)]
    public bool bApenasNaoExportados;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
    public bool bApenasVendasCartao;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=9)]
    public bool bApenasCancelados;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
    public int iConteudo;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
    public bool bRav;
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=12)]
    public bool utilizarDataDeInclusao;
    
    public ListaVendas2RequestBody() {
    }
    
    public ListaVendas2RequestBody(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFim, int iSistema, string sLocalizador, string sBilhete, bool bApenasNaoExportados, bool bApenasVendasCartao, bool bApenasCancelados, int iConteudo, bool bRav, bool utilizarDataDeInclusao) {
        this.sUsuario = sUsuario;
        this.sPassword = sPassword;
        this.dInicio = dInicio;
        this.dFim = dFim;
        this.iSistema = iSistema;
        this.sLocalizador = sLocalizador;
        this.sBilhete = sBilhete;
        this.bApenasNaoExportados = bApenasNaoExportados;
        this.bApenasVendasCartao = bApenasVendasCartao;
        this.bApenasCancelados = bApenasCancelados;
        this.iConteudo = iConteudo;
        this.bRav = bRav;
        this.utilizarDataDeInclusao = utilizarDataDeInclusao;
    }
}
