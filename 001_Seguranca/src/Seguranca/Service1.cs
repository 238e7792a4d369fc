using RestSharp;
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[DataContract(Namespace = "http://tempuri.org/")]
public class ListaVendasRequestBody {
    [DataMember(EmitDefaultValue = false, Order = 0)]
    public string sUsuario;

    [DataMember(EmitDefaultValue = false, Order = 1)]
    public string sPassword;

    [DataMember(Order = 2)]
    public DateTime dInicio;

    [DataMember(Order = 3)]
    public DateTime dFim;

    [DataMember(Order = 4)]
    public int iSistema;

    [DataMember(EmitDefaultValue = false, Order = 5)]
    public string sLocalizador;

    [DataMember(EmitDefaultValue = false, Order = 6)]
    public string sBilhete;

    [DataMember(Order = 7)]
    public bool bApenasNaoExportados;

    [DataMember(Order = 8)]
    public bool bApenasVendasCartao;

    [DataMember(Order = 9)]
    public bool bApenasCancelados;

    [DataMember(Order = 10)]
    public int iConteudo;

    [DataMember(Order = 11)]
    public bool bRav;

    public ListaVendasRequestBody() {
    }

    public ListaVendasRequestBody(string sUsuario, string sPassword, DateTime dInicio, DateTime dFim,
        int iSistema, string sLocalizador, string sBilhete, bool bApenasNaoExportados,
        bool bApenasVendasCartao, bool bApenasCancelados, int iConteudo, bool bRav) {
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
    }
}
