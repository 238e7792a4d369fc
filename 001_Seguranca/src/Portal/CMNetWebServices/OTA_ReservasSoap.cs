namespace Seguranca.WebServiceCMNet {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.cmnet/xmlwebservices2/", ConfigurationName="WebServiceCMNet.OTA_ReservasSoap")]
    public interface OTA_ReservasSoap {
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaDispHotelValorDiaDia", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaDispHotelValorDiaDiaResponse xmlConsultaDispHotelValorDiaDia(xmlConsultaDispHotelValorDiaDiaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaDispHotelValorDiaDia", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaDispHotelValorDiaDiaResponse> xmlConsultaDispHotelValorDiaDiaAsync(xmlConsultaDispHotelValorDiaDiaRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaReservasHoteis", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaReservasHoteisResponse xmlConsultaReservasHoteis(xmlConsultaReservasHoteisRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaReservasHoteis", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaReservasHoteisResponse> xmlConsultaReservasHoteisAsync(xmlConsultaReservasHoteisRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaHoteis", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaHoteisResponse xmlConsultaHoteis(xmlConsultaHoteisRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaHoteis", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaHoteisResponse> xmlConsultaHoteisAsync(xmlConsultaHoteisRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlIncluiAlteraReserva", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlIncluiAlteraReservaResponse xmlIncluiAlteraReserva(xmlIncluiAlteraReservaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlIncluiAlteraReserva", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlIncluiAlteraReservaResponse> xmlIncluiAlteraReservaAsync(xmlIncluiAlteraReservaRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlIncluiAlteraReservaPorValor", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlIncluiAlteraReservaPorValorResponse xmlIncluiAlteraReservaPorValor(xmlIncluiAlteraReservaPorValorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlIncluiAlteraReservaPorValor", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlIncluiAlteraReservaPorValorResponse> xmlIncluiAlteraReservaPorValorAsync(xmlIncluiAlteraReservaPorValorRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlCancelaReservaHotel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlCancelaReservaHotelResponse xmlCancelaReservaHotel(xmlCancelaReservaHotelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlCancelaReservaHotel", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlCancelaReservaHotelResponse> xmlCancelaReservaHotelAsync(xmlCancelaReservaHotelRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlRevisaoDispHotel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlRevisaoDispHotelResponse xmlRevisaoDispHotel(xmlRevisaoDispHotelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlRevisaoDispHotel", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlRevisaoDispHotelResponse> xmlRevisaoDispHotelAsync(xmlRevisaoDispHotelRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlCartoesAceitosHotel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlCartoesAceitosHotelResponse xmlCartoesAceitosHotel(xmlCartoesAceitosHotelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlCartoesAceitosHotel", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlCartoesAceitosHotelResponse> xmlCartoesAceitosHotelAsync(xmlCartoesAceitosHotelRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlCadastroAgEmp", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlCadastroAgEmpResponse xmlCadastroAgEmp(xmlCadastroAgEmpRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlCadastroAgEmp", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlCadastroAgEmpResponse> xmlCadastroAgEmpAsync(xmlCadastroAgEmpRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlPing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlPingResponse xmlPing(xmlPingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlPing", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlPingResponse> xmlPingAsync(xmlPingRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlRetornaInfoHotel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlRetornaInfoHotelResponse xmlRetornaInfoHotel(xmlRetornaInfoHotelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlRetornaInfoHotel", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlRetornaInfoHotelResponse> xmlRetornaInfoHotelAsync(xmlRetornaInfoHotelRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaRefPoints", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaRefPointsResponse xmlConsultaRefPoints(xmlConsultaRefPointsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaRefPoints", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaRefPointsResponse> xmlConsultaRefPointsAsync(xmlConsultaRefPointsRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaRedesMarcas", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaRedesMarcasResponse xmlConsultaRedesMarcas(xmlConsultaRedesMarcasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaRedesMarcas", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaRedesMarcasResponse> xmlConsultaRedesMarcasAsync(xmlConsultaRedesMarcasRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlAutenticaFuncionario", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlAutenticaFuncionarioResponse xmlAutenticaFuncionario(xmlAutenticaFuncionarioRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlAutenticaFuncionario", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlAutenticaFuncionarioResponse> xmlAutenticaFuncionarioAsync(xmlAutenticaFuncionarioRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaPoliticasProduto", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaPoliticasProdutoResponse xmlConsultaPoliticasProduto(xmlConsultaPoliticasProdutoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaPoliticasProduto", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaPoliticasProdutoResponse> xmlConsultaPoliticasProdutoAsync(xmlConsultaPoliticasProdutoRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaPosto", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaPostoResponse xmlConsultaPosto(xmlConsultaPostoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaPosto", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaPostoResponse> xmlConsultaPostoAsync(xmlConsultaPostoRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaDestinos", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaDestinosResponse xmlConsultaDestinos(xmlConsultaDestinosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaDestinos", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaDestinosResponse> xmlConsultaDestinosAsync(xmlConsultaDestinosRequest request);
        
        // CODEGEN: Generating message contract since element name cod_mensagem from namespace http://www.cmnet/xmlwebservices2/ is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaInfoHotelRedeMarca", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        xmlConsultaInfoHotelRedeMarcaResponse xmlConsultaInfoHotelRedeMarca(xmlConsultaInfoHotelRedeMarcaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cmnet/xmlwebservices2/xmlConsultaInfoHotelRedeMarca", ReplyAction="*")]
        System.Threading.Tasks.Task<xmlConsultaInfoHotelRedeMarcaResponse> xmlConsultaInfoHotelRedeMarcaAsync(xmlConsultaInfoHotelRedeMarcaRequest request);
    }
}
