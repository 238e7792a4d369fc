#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ZaldatiaSoap")]
public interface ZaldatiaSoap
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Reembolsos", ReplyAction="*")]
    ReembolsosResponse Reembolsos(ReembolsosRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Reembolsos", ReplyAction="*")]
    System.Threading.Tasks.Task<ReembolsosResponse> ReembolsosAsync(ReembolsosRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Vendas", ReplyAction="*")]
    VendasResponse Vendas(VendasRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Vendas", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasResponse> VendasAsync(VendasRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Optitravel", ReplyAction="*")]
    OptitravelResponse Optitravel(OptitravelRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Optitravel", ReplyAction="*")]
    System.Threading.Tasks.Task<OptitravelResponse> OptitravelAsync(OptitravelRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaPorLocalizador", ReplyAction="*")]
    VendaPorLocalizadorResponse VendaPorLocalizador(VendaPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaPorLocalizador", ReplyAction="*")]
    System.Threading.Tasks.Task<VendaPorLocalizadorResponse> VendaPorLocalizadorAsync(VendaPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasPorDataHora", ReplyAction="*")]
    VendasPorDataHoraResponse VendasPorDataHora(VendasPorDataHoraRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasPorDataHora", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasPorDataHoraResponse> VendasPorDataHoraAsync(VendasPorDataHoraRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasHotel", ReplyAction="*")]
    VendasHotelResponse VendasHotel(VendasHotelRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasHotel", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasHotelResponse> VendasHotelAsync(VendasHotelRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaHotelPorIdentificador", ReplyAction="*")]
    VendaHotelPorIdentificadorResponse VendaHotelPorIdentificador(VendaHotelPorIdentificadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaHotelPorIdentificador", ReplyAction="*")]
    System.Threading.Tasks.Task<VendaHotelPorIdentificadorResponse> VendaHotelPorIdentificadorAsync(VendaHotelPorIdentificadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasCarro", ReplyAction="*")]
    VendasCarroResponse VendasCarro(VendasCarroRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasCarro", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasCarroResponse> VendasCarroAsync(VendasCarroRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaCarroPorLocalizador", ReplyAction="*")]
    VendaCarroPorLocalizadorResponse VendaCarroPorLocalizador(VendaCarroPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaCarroPorLocalizador", ReplyAction="*")]
    System.Threading.Tasks.Task<VendaCarroPorLocalizadorResponse> VendaCarroPorLocalizadorAsync(VendaCarroPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRodoviario", ReplyAction="*")]
    VendasRodoviarioResponse VendasRodoviario(VendasRodoviarioRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRodoviario", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasRodoviarioResponse> VendasRodoviarioAsync(VendasRodoviarioRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaRodoviarioPorIdentificador", ReplyAction="*")]
    VendaRodoviarioPorIdentificadorResponse VendaRodoviarioPorIdentificador(VendaRodoviarioPorIdentificadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaRodoviarioPorIdentificador", ReplyAction="*")]
    System.Threading.Tasks.Task<VendaRodoviarioPorIdentificadorResponse> VendaRodoviarioPorIdentificadorAsync(VendaRodoviarioPorIdentificadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSeguro", ReplyAction="*")]
    VendasSeguroResponse VendasSeguro(VendasSeguroRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSeguro", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasSeguroResponse> VendasSeguroAsync(VendasSeguroRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaSeguroPorLocalizador", ReplyAction="*")]
    VendaSeguroPorLocalizadorResponse VendaSeguroPorLocalizador(VendaSeguroPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaSeguroPorLocalizador", ReplyAction="*")]
    System.Threading.Tasks.Task<VendaSeguroPorLocalizadorResponse> VendaSeguroPorLocalizadorAsync(VendaSeguroPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/TaxaDeServico", ReplyAction="*")]
    TaxaDeServicoResponse TaxaDeServico(TaxaDeServicoRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/TaxaDeServico", ReplyAction="*")]
    System.Threading.Tasks.Task<TaxaDeServicoResponse> TaxaDeServicoAsync(TaxaDeServicoRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasString", ReplyAction="*")]
    VendasStringResponse VendasString(VendasStringRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasString", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasStringResponse> VendasStringAsync(VendasStringRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRextur", ReplyAction="*")]
    VendasRexturResponse VendasRextur(VendasRexturRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRextur", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasRexturResponse> VendasRexturAsync(VendasRexturRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ReservasPorLocalizador", ReplyAction="*")]
    ReservasPorLocalizadorResponse ReservasPorLocalizador(ReservasPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ReservasPorLocalizador", ReplyAction="*")]
    System.Threading.Tasks.Task<ReservasPorLocalizadorResponse> ReservasPorLocalizadorAsync(ReservasPorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListaVendas", ReplyAction="*")]
    ListaVendasResponse ListaVendas(ListaVendasRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListaVendas", ReplyAction="*")]
    System.Threading.Tasks.Task<ListaVendasResponse> ListaVendasAsync(ListaVendasRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListaVendas2", ReplyAction="*")]
    ListaVendas2Response ListaVendas2(ListaVendas2Request request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListaVendas2", ReplyAction="*")]
    System.Threading.Tasks.Task<ListaVendas2Response> ListaVendas2Async(ListaVendas2Request request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RoboListarVendas", ReplyAction="*")]
    RoboListarVendasResponse RoboListarVendas(RoboListarVendasRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RoboListarVendas", ReplyAction="*")]
    System.Threading.Tasks.Task<RoboListarVendasResponse> RoboListarVendasAsync(RoboListarVendasRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasWintour", ReplyAction="*")]
    VendasWintourResponse VendasWintour(VendasWintourRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasWintour", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasWintourResponse> VendasWintourAsync(VendasWintourRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasWintourDataHora", ReplyAction="*")]
    VendasWintourDataHoraResponse VendasWintourDataHora(VendasWintourDataHoraRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasWintourDataHora", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasWintourDataHoraResponse> VendasWintourDataHoraAsync(VendasWintourDataHoraRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VentasWintourCliente", ReplyAction="*")]
    VentasWintourClienteResponse VentasWintourCliente(VentasWintourClienteRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VentasWintourCliente", ReplyAction="*")]
    System.Threading.Tasks.Task<VentasWintourClienteResponse> VentasWintourClienteAsync(VentasWintourClienteRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VentasWintourClientePorDataEHora", ReplyAction="*")]
    VentasWintourClientePorDataEHoraResponse VentasWintourClientePorDataEHora(VentasWintourClientePorDataEHoraRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VentasWintourClientePorDataEHora", ReplyAction="*")]
    System.Threading.Tasks.Task<VentasWintourClientePorDataEHoraResponse> VentasWintourClientePorDataEHoraAsync(VentasWintourClientePorDataEHoraRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSisav", ReplyAction="*")]
    VendasSisavResponse VendasSisav(VendasSisavRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSisav", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasSisavResponse> VendasSisavAsync(VendasSisavRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSisavNOVO", ReplyAction="*")]
    VendasSisavNOVOResponse VendasSisavNOVO(VendasSisavNOVORequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSisavNOVO", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasSisavNOVOResponse> VendasSisavNOVOAsync(VendasSisavNOVORequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RoboVendasSisav", ReplyAction="*")]
    RoboVendasSisavResponse RoboVendasSisav(RoboVendasSisavRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RoboVendasSisav", ReplyAction="*")]
    System.Threading.Tasks.Task<RoboVendasSisavResponse> RoboVendasSisavAsync(RoboVendasSisavRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegenteAereo", ReplyAction="*")]
    VendasRegenteAereoResponse VendasRegenteAereo(VendasRegenteAereoRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegenteAereo", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasRegenteAereoResponse> VendasRegenteAereoAsync(VendasRegenteAereoRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegenteHotel", ReplyAction="*")]
    VendasRegenteHotelResponse VendasRegenteHotel(VendasRegenteHotelRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegenteHotel", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasRegenteHotelResponse> VendasRegenteHotelAsync(VendasRegenteHotelRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegenteCarro", ReplyAction="*")]
    VendasRegenteCarroResponse VendasRegenteCarro(VendasRegenteCarroRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegenteCarro", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasRegenteCarroResponse> VendasRegenteCarroAsync(VendasRegenteCarroRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasWoofficePorLocalizador", ReplyAction="*")]
    VendasWoofficePorLocalizadorResponse VendasWoofficePorLocalizador(VendasWoofficePorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasWoofficePorLocalizador", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasWoofficePorLocalizadorResponse> VendasWoofficePorLocalizadorAsync(VendasWoofficePorLocalizadorRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasApps", ReplyAction="*")]
    VendasAppsResponse VendasApps(VendasAppsRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasApps", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasAppsResponse> VendasAppsAsync(VendasAppsRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasCoinfo", ReplyAction="*")]
    VendasCoinfoResponse VendasCoinfo(VendasCoinfoRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasCoinfo", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasCoinfoResponse> VendasCoinfoAsync(VendasCoinfoRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaBenner", ReplyAction="*")]
    VendaBennerResponse VendaBenner(VendaBennerRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendaBenner", ReplyAction="*")]
    System.Threading.Tasks.Task<VendaBennerResponse> VendaBennerAsync(VendaBennerRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegente", ReplyAction="*")]
    VendasRegenteResponse VendasRegente(VendasRegenteRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasRegente", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasRegenteResponse> VendasRegenteAsync(VendasRegenteRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSalesImport", ReplyAction="*")]
    VendasSalesImportResponse VendasSalesImport(VendasSalesImportRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/VendasSalesImport", ReplyAction="*")]
    System.Threading.Tasks.Task<VendasSalesImportResponse> VendasSalesImportAsync(VendasSalesImportRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SetarVendaExportada", ReplyAction="*")]
    SetarVendaExportadaResponse SetarVendaExportada(SetarVendaExportadaRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SetarVendaExportada", ReplyAction="*")]
    System.Threading.Tasks.Task<SetarVendaExportadaResponse> SetarVendaExportadaAsync(SetarVendaExportadaRequest request);
}

#pragma warning restore 1591
