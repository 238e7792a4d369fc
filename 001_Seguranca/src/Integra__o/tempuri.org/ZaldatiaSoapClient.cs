namespace tempuri.org {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ZaldatiaSoapClient : System.ServiceModel.ClientBase<ZaldatiaSoap>, ZaldatiaSoap {
        public ZaldatiaSoapClient() {
        }
        
        public ZaldatiaSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ZaldatiaSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ZaldatiaSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ZaldatiaSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.ReembolsosResponse tempuri.org.ZaldatiaSoap.Reembolsos(tempuri.org.ReembolsosRequest request) {
            return base.Channel.Reembolsos(request);
        }
        
        public string Reembolsos(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal, string numeroProtocolo) {
            tempuri.org.ReembolsosRequest inValue = new tempuri.org.ReembolsosRequest();
            inValue.Body = new tempuri.org.ReembolsosRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.numeroProtocolo = numeroProtocolo;
            tempuri.org.ReembolsosResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).Reembolsos(inValue);
            return retVal.Body.ReembolsosResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.ReembolsosResponse> tempuri.org.ZaldatiaSoap.ReembolsosAsync(tempuri.org.ReembolsosRequest request) {
            return base.Channel.ReembolsosAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.ReembolsosResponse> ReembolsosAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal, string numeroProtocolo) {
            tempuri.org.ReembolsosRequest inValue = new tempuri.org.ReembolsosRequest();
            inValue.Body = new tempuri.org.ReembolsosRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.numeroProtocolo = numeroProtocolo;
            return ((tempuri.org.ZaldatiaSoap)(this)).ReembolsosAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasResponse tempuri.org.ZaldatiaSoap.Vendas(tempuri.org.VendasRequest request) {
            return base.Channel.Vendas(request);
        }
        
        public string Vendas(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRequest inValue = new tempuri.org.VendasRequest();
            inValue.Body = new tempuri.org.VendasRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).Vendas(inValue);
            return retVal.Body.VendasResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasResponse> tempuri.org.ZaldatiaSoap.VendasAsync(tempuri.org.VendasRequest request) {
            return base.Channel.VendasAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasResponse> VendasAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRequest inValue = new tempuri.org.VendasRequest();
            inValue.Body = new tempuri.org.VendasRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.OptitravelResponse tempuri.org.ZaldatiaSoap.Optitravel(tempuri.org.OptitravelRequest request) {
            return base.Channel.Optitravel(request);
        }
        
        public string Optitravel(string sUsuario, string sPassword, string sLocalizador) {
            tempuri.org.OptitravelRequest inValue = new tempuri.org.OptitravelRequest();
            inValue.Body = new tempuri.org.OptitravelRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.sLocalizador = sLocalizador;
            tempuri.org.OptitravelResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).Optitravel(inValue);
            return retVal.Body.OptitravelResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.OptitravelResponse> tempuri.org.ZaldatiaSoap.OptitravelAsync(tempuri.org.OptitravelRequest request) {
            return base.Channel.OptitravelAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.OptitravelResponse> OptitravelAsync(string sUsuario, string sPassword, string sLocalizador) {
            tempuri.org.OptitravelRequest inValue = new tempuri.org.OptitravelRequest();
            inValue.Body = new tempuri.org.OptitravelRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.sLocalizador = sLocalizador;
            return ((tempuri.org.ZaldatiaSoap)(this)).OptitravelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendaPorLocalizadorResponse tempuri.org.ZaldatiaSoap.VendaPorLocalizador(tempuri.org.VendaPorLocalizadorRequest request) {
            return base.Channel.VendaPorLocalizador(request);
        }
        
        public string VendaPorLocalizador(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.VendaPorLocalizadorRequest inValue = new tempuri.org.VendaPorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendaPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            tempuri.org.VendaPorLocalizadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendaPorLocalizador(inValue);
            return retVal.Body.VendaPorLocalizadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendaPorLocalizadorResponse> tempuri.org.ZaldatiaSoap.VendaPorLocalizadorAsync(tempuri.org.VendaPorLocalizadorRequest request) {
            return base.Channel.VendaPorLocalizadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendaPorLocalizadorResponse> VendaPorLocalizadorAsync(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.VendaPorLocalizadorRequest inValue = new tempuri.org.VendaPorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendaPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendaPorLocalizadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasPorDataHoraResponse tempuri.org.ZaldatiaSoap.VendasPorDataHora(tempuri.org.VendasPorDataHoraRequest request) {
            return base.Channel.VendasPorDataHora(request);
        }
        
        public string VendasPorDataHora(string sUsuario, string sPassword, string dInicio, string dFinal, string hInicio, string hFim) {
            tempuri.org.VendasPorDataHoraRequest inValue = new tempuri.org.VendasPorDataHoraRequest();
            inValue.Body = new tempuri.org.VendasPorDataHoraRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.hInicio = hInicio;
            inValue.Body.hFim = hFim;
            tempuri.org.VendasPorDataHoraResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasPorDataHora(inValue);
            return retVal.Body.VendasPorDataHoraResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasPorDataHoraResponse> tempuri.org.ZaldatiaSoap.VendasPorDataHoraAsync(tempuri.org.VendasPorDataHoraRequest request) {
            return base.Channel.VendasPorDataHoraAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasPorDataHoraResponse> VendasPorDataHoraAsync(string sUsuario, string sPassword, string dInicio, string dFinal, string hInicio, string hFim) {
            tempuri.org.VendasPorDataHoraRequest inValue = new tempuri.org.VendasPorDataHoraRequest();
            inValue.Body = new tempuri.org.VendasPorDataHoraRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.hInicio = hInicio;
            inValue.Body.hFim = hFim;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasPorDataHoraAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasHotelResponse tempuri.org.ZaldatiaSoap.VendasHotel(tempuri.org.VendasHotelRequest request) {
            return base.Channel.VendasHotel(request);
        }
        
        public string VendasHotel(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasHotelRequest inValue = new tempuri.org.VendasHotelRequest();
            inValue.Body = new tempuri.org.VendasHotelRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasHotelResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasHotel(inValue);
            return retVal.Body.VendasHotelResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasHotelResponse> tempuri.org.ZaldatiaSoap.VendasHotelAsync(tempuri.org.VendasHotelRequest request) {
            return base.Channel.VendasHotelAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasHotelResponse> VendasHotelAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasHotelRequest inValue = new tempuri.org.VendasHotelRequest();
            inValue.Body = new tempuri.org.VendasHotelRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasHotelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendaHotelPorIdentificadorResponse tempuri.org.ZaldatiaSoap.VendaHotelPorIdentificador(tempuri.org.VendaHotelPorIdentificadorRequest request) {
            return base.Channel.VendaHotelPorIdentificador(request);
        }
        
        public string VendaHotelPorIdentificador(string sUsuario, string sPassword, string Identificador) {
            tempuri.org.VendaHotelPorIdentificadorRequest inValue = new tempuri.org.VendaHotelPorIdentificadorRequest();
            inValue.Body = new tempuri.org.VendaHotelPorIdentificadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Identificador = Identificador;
            tempuri.org.VendaHotelPorIdentificadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendaHotelPorIdentificador(inValue);
            return retVal.Body.VendaHotelPorIdentificadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendaHotelPorIdentificadorResponse> tempuri.org.ZaldatiaSoap.VendaHotelPorIdentificadorAsync(tempuri.org.VendaHotelPorIdentificadorRequest request) {
            return base.Channel.VendaHotelPorIdentificadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendaHotelPorIdentificadorResponse> VendaHotelPorIdentificadorAsync(string sUsuario, string sPassword, string Identificador) {
            tempuri.org.VendaHotelPorIdentificadorRequest inValue = new tempuri.org.VendaHotelPorIdentificadorRequest();
            inValue.Body = new tempuri.org.VendaHotelPorIdentificadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Identificador = Identificador;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendaHotelPorIdentificadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasCarroResponse tempuri.org.ZaldatiaSoap.VendasCarro(tempuri.org.VendasCarroRequest request) {
            return base.Channel.VendasCarro(request);
        }
        
        public string VendasCarro(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasCarroRequest inValue = new tempuri.org.VendasCarroRequest();
            inValue.Body = new tempuri.org.VendasCarroRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasCarroResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasCarro(inValue);
            return retVal.Body.VendasCarroResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasCarroResponse> tempuri.org.ZaldatiaSoap.VendasCarroAsync(tempuri.org.VendasCarroRequest request) {
            return base.Channel.VendasCarroAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasCarroResponse> VendasCarroAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasCarroRequest inValue = new tempuri.org.VendasCarroRequest();
            inValue.Body = new tempuri.org.VendasCarroRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasCarroAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendaCarroPorLocalizadorResponse tempuri.org.ZaldatiaSoap.VendaCarroPorLocalizador(tempuri.org.VendaCarroPorLocalizadorRequest request) {
            return base.Channel.VendaCarroPorLocalizador(request);
        }
        
        public string VendaCarroPorLocalizador(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.VendaCarroPorLocalizadorRequest inValue = new tempuri.org.VendaCarroPorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendaCarroPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            tempuri.org.VendaCarroPorLocalizadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendaCarroPorLocalizador(inValue);
            return retVal.Body.VendaCarroPorLocalizadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendaCarroPorLocalizadorResponse> tempuri.org.ZaldatiaSoap.VendaCarroPorLocalizadorAsync(tempuri.org.VendaCarroPorLocalizadorRequest request) {
            return base.Channel.VendaCarroPorLocalizadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendaCarroPorLocalizadorResponse> VendaCarroPorLocalizadorAsync(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.VendaCarroPorLocalizadorRequest inValue = new tempuri.org.VendaCarroPorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendaCarroPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendaCarroPorLocalizadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasRodoviarioResponse tempuri.org.ZaldatiaSoap.VendasRodoviario(tempuri.org.VendasRodoviarioRequest request) {
            return base.Channel.VendasRodoviario(request);
        }
        
        public string VendasRodoviario(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRodoviarioRequest inValue = new tempuri.org.VendasRodoviarioRequest();
            inValue.Body = new tempuri.org.VendasRodoviarioRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasRodoviarioResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasRodoviario(inValue);
            return retVal.Body.VendasRodoviarioResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasRodoviarioResponse> tempuri.org.ZaldatiaSoap.VendasRodoviarioAsync(tempuri.org.VendasRodoviarioRequest request) {
            return base.Channel.VendasRodoviarioAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasRodoviarioResponse> VendasRodoviarioAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRodoviarioRequest inValue = new tempuri.org.VendasRodoviarioRequest();
            inValue.Body = new tempuri.org.VendasRodoviarioRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasRodoviarioAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendaRodoviarioPorIdentificadorResponse tempuri.org.ZaldatiaSoap.VendaRodoviarioPorIdentificador(tempuri.org.VendaRodoviarioPorIdentificadorRequest request) {
            return base.Channel.VendaRodoviarioPorIdentificador(request);
        }
        
        public string VendaRodoviarioPorIdentificador(string sUsuario, string sPassword, string Identificador) {
            tempuri.org.VendaRodoviarioPorIdentificadorRequest inValue = new tempuri.org.VendaRodoviarioPorIdentificadorRequest();
            inValue.Body = new tempuri.org.VendaRodoviarioPorIdentificadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Identificador = Identificador;
            tempuri.org.VendaRodoviarioPorIdentificadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendaRodoviarioPorIdentificador(inValue);
            return retVal.Body.VendaRodoviarioPorIdentificadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendaRodoviarioPorIdentificadorResponse> tempuri.org.ZaldatiaSoap.VendaRodoviarioPorIdentificadorAsync(tempuri.org.VendaRodoviarioPorIdentificadorRequest request) {
            return base.Channel.VendaRodoviarioPorIdentificadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendaRodoviarioPorIdentificadorResponse> VendaRodoviarioPorIdentificadorAsync(string sUsuario, string sPassword, string Identificador) {
            tempuri.org.VendaRodoviarioPorIdentificadorRequest inValue = new tempuri.org.VendaRodoviarioPorIdentificadorRequest();
            inValue.Body = new tempuri.org.VendaRodoviarioPorIdentificadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Identificador = Identificador;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendaRodoviarioPorIdentificadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasSeguroResponse tempuri.org.ZaldatiaSoap.VendasSeguro(tempuri.org.VendasSeguroRequest request) {
            return base.Channel.VendasSeguro(request);
        }
        
        public string VendasSeguro(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasSeguroRequest inValue = new tempuri.org.VendasSeguroRequest();
            inValue.Body = new tempuri.org.VendasSeguroRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasSeguroResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasSeguro(inValue);
            return retVal.Body.VendasSeguroResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasSeguroResponse> tempuri.org.ZaldatiaSoap.VendasSeguroAsync(tempuri.org.VendasSeguroRequest request) {
            return base.Channel.VendasSeguroAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasSeguroResponse> VendasSeguroAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasSeguroRequest inValue = new tempuri.org.VendasSeguroRequest();
            inValue.Body = new tempuri.org.VendasSeguroRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasSeguroAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendaSeguroPorLocalizadorResponse tempuri.org.ZaldatiaSoap.VendaSeguroPorLocalizador(tempuri.org.VendaSeguroPorLocalizadorRequest request) {
            return base.Channel.VendaSeguroPorLocalizador(request);
        }
        
        public string VendaSeguroPorLocalizador(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.VendaSeguroPorLocalizadorRequest inValue = new tempuri.org.VendaSeguroPorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendaSeguroPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            tempuri.org.VendaSeguroPorLocalizadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendaSeguroPorLocalizador(inValue);
            return retVal.Body.VendaSeguroPorLocalizadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendaSeguroPorLocalizadorResponse> tempuri.org.ZaldatiaSoap.VendaSeguroPorLocalizadorAsync(tempuri.org.VendaSeguroPorLocalizadorRequest request) {
            return base.Channel.VendaSeguroPorLocalizadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendaSeguroPorLocalizadorResponse> VendaSeguroPorLocalizadorAsync(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.VendaSeguroPorLocalizadorRequest inValue = new tempuri.org.VendaSeguroPorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendaSeguroPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendaSeguroPorLocalizadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.TaxaDeServicoResponse tempuri.org.ZaldatiaSoap.TaxaDeServico(tempuri.org.TaxaDeServicoRequest request) {
            return base.Channel.TaxaDeServico(request);
        }
        
        public string TaxaDeServico(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.TaxaDeServicoRequest inValue = new tempuri.org.TaxaDeServicoRequest();
            inValue.Body = new tempuri.org.TaxaDeServicoRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.TaxaDeServicoResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).TaxaDeServico(inValue);
            return retVal.Body.TaxaDeServicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.TaxaDeServicoResponse> tempuri.org.ZaldatiaSoap.TaxaDeServicoAsync(tempuri.org.TaxaDeServicoRequest request) {
            return base.Channel.TaxaDeServicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.TaxaDeServicoResponse> TaxaDeServicoAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.TaxaDeServicoRequest inValue = new tempuri.org.TaxaDeServicoRequest();
            inValue.Body = new tempuri.org.TaxaDeServicoRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).TaxaDeServicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasStringResponse tempuri.org.ZaldatiaSoap.VendasString(tempuri.org.VendasStringRequest request) {
            return base.Channel.VendasString(request);
        }
        
        public string VendasString(string sUsuario, string sPassword, string dInicio, string dFinal) {
            tempuri.org.VendasStringRequest inValue = new tempuri.org.VendasStringRequest();
            inValue.Body = new tempuri.org.VendasStringRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasStringResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasString(inValue);
            return retVal.Body.VendasStringResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasStringResponse> tempuri.org.ZaldatiaSoap.VendasStringAsync(tempuri.org.VendasStringRequest request) {
            return base.Channel.VendasStringAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasStringResponse> VendasStringAsync(string sUsuario, string sPassword, string dInicio, string dFinal) {
            tempuri.org.VendasStringRequest inValue = new tempuri.org.VendasStringRequest();
            inValue.Body = new tempuri.org.VendasStringRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasStringAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasRexturResponse tempuri.org.ZaldatiaSoap.VendasRextur(tempuri.org.VendasRexturRequest request) {
            return base.Channel.VendasRextur(request);
        }
        
        public string VendasRextur(string sUsuario, string sPassword, string dInicio, string dFinal) {
            tempuri.org.VendasRexturRequest inValue = new tempuri.org.VendasRexturRequest();
            inValue.Body = new tempuri.org.VendasRexturRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasRexturResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasRextur(inValue);
            return retVal.Body.VendasRexturResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasRexturResponse> tempuri.org.ZaldatiaSoap.VendasRexturAsync(tempuri.org.VendasRexturRequest request) {
            return base.Channel.VendasRexturAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasRexturResponse> VendasRexturAsync(string sUsuario, string sPassword, string dInicio, string dFinal) {
            tempuri.org.VendasRexturRequest inValue = new tempuri.org.VendasRexturRequest();
            inValue.Body = new tempuri.org.VendasRexturRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasRexturAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.ReservasPorLocalizadorResponse tempuri.org.ZaldatiaSoap.ReservasPorLocalizador(tempuri.org.ReservasPorLocalizadorRequest request) {
            return base.Channel.ReservasPorLocalizador(request);
        }
        
        public string ReservasPorLocalizador(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.ReservasPorLocalizadorRequest inValue = new tempuri.org.ReservasPorLocalizadorRequest();
            inValue.Body = new tempuri.org.ReservasPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            tempuri.org.ReservasPorLocalizadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).ReservasPorLocalizador(inValue);
            return retVal.Body.ReservasPorLocalizadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.ReservasPorLocalizadorResponse> tempuri.org.ZaldatiaSoap.ReservasPorLocalizadorAsync(tempuri.org.ReservasPorLocalizadorRequest request) {
            return base.Channel.ReservasPorLocalizadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.ReservasPorLocalizadorResponse> ReservasPorLocalizadorAsync(string sUsuario, string sPassword, string Localizador) {
            tempuri.org.ReservasPorLocalizadorRequest inValue = new tempuri.org.ReservasPorLocalizadorRequest();
            inValue.Body = new tempuri.org.ReservasPorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            return ((tempuri.org.ZaldatiaSoap)(this)).ReservasPorLocalizadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.ListaVendasResponse tempuri.org.ZaldatiaSoap.ListaVendas(tempuri.org.ListaVendasRequest request) {
            return base.Channel.ListaVendas(request);
        }
        
        public tempuri.org.ArrayOfString ListaVendas(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFim, int iSistema, string sLocalizador, string sBilhete, bool bApenasNaoExportados, bool bApenasVendasCartao, bool bApenasCancelados, int iConteudo, bool bRav) {
            tempuri.org.ListaVendasRequest inValue = new tempuri.org.ListaVendasRequest();
            inValue.Body = new tempuri.org.ListaVendasRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFim = dFim;
            inValue.Body.iSistema = iSistema;
            inValue.Body.sLocalizador = sLocalizador;
            inValue.Body.sBilhete = sBilhete;
            inValue.Body.bApenasNaoExportados = bApenasNaoExportados;
            inValue.Body.bApenasVendasCartao = bApenasVendasCartao;
            inValue.Body.bApenasCancelados = bApenasCancelados;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.bRav = bRav;
            tempuri.org.ListaVendasResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).ListaVendas(inValue);
            return retVal.Body.ListaVendasResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.ListaVendasResponse> tempuri.org.ZaldatiaSoap.ListaVendasAsync(tempuri.org.ListaVendasRequest request) {
            return base.Channel.ListaVendasAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.ListaVendasResponse> ListaVendasAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFim, int iSistema, string sLocalizador, string sBilhete, bool bApenasNaoExportados, bool bApenasVendasCartao, bool bApenasCancelados, int iConteudo, bool bRav) {
            tempuri.org.ListaVendasRequest inValue = new tempuri.org.ListaVendasRequest();
            inValue.Body = new tempuri.org.ListaVendasRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFim = dFim;
            inValue.Body.iSistema = iSistema;
            inValue.Body.sLocalizador = sLocalizador;
            inValue.Body.sBilhete = sBilhete;
            inValue.Body.bApenasNaoExportados = bApenasNaoExportados;
            inValue.Body.bApenasVendasCartao = bApenasVendasCartao;
            inValue.Body.bApenasCancelados = bApenasCancelados;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.bRav = bRav;
            return ((tempuri.org.ZaldatiaSoap)(this)).ListaVendasAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.ListaVendas2Response tempuri.org.ZaldatiaSoap.ListaVendas2(tempuri.org.ListaVendas2Request request) {
            return base.Channel.ListaVendas2(request);
        }
        
        public tempuri.org.ArrayOfString ListaVendas2(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFim, int iSistema, string sLocalizador, string sBilhete, bool bApenasNaoExportados, bool bApenasVendasCartao, bool bApenasCancelados, int iConteudo, bool bRav, bool utilizarDataDeInclusao) {
            tempuri.org.ListaVendas2Request inValue = new tempuri.org.ListaVendas2Request();
            inValue.Body = new tempuri.org.ListaVendas2RequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFim = dFim;
            inValue.Body.iSistema = iSistema;
            inValue.Body.sLocalizador = sLocalizador;
            inValue.Body.sBilhete = sBilhete;
            inValue.Body.bApenasNaoExportados = bApenasNaoExportados;
            inValue.Body.bApenasVendasCartao = bApenasVendasCartao;
            inValue.Body.bApenasCancelados = bApenasCancelados;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.bRav = bRav;
            inValue.Body.utilizarDataDeInclusao = utilizarDataDeInclusao;
            tempuri.org.ListaVendas2Response retVal = ((tempuri.org.ZaldatiaSoap)(this)).ListaVendas2(inValue);
            return retVal.Body.ListaVendas2Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.ListaVendas2Response> tempuri.org.ZaldatiaSoap.ListaVendas2Async(tempuri.org.ListaVendas2Request request) {
            return base.Channel.ListaVendas2Async(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.ListaVendas2Response> ListaVendas2Async(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFim, int iSistema, string sLocalizador, string sBilhete, bool bApenasNaoExportados, bool bApenasVendasCartao, bool bApenasCancelados, int iConteudo, bool bRav, bool utilizarDataDeInclusao) {
            tempuri.org.ListaVendas2Request inValue = new tempuri.org.ListaVendas2Request();
            inValue.Body = new tempuri.org.ListaVendas2RequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFim = dFim;
            inValue.Body.iSistema = iSistema;
            inValue.Body.sLocalizador = sLocalizador;
            inValue.Body.sBilhete = sBilhete;
            inValue.Body.bApenasNaoExportados = bApenasNaoExportados;
            inValue.Body.bApenasVendasCartao = bApenasVendasCartao;
            inValue.Body.bApenasCancelados = bApenasCancelados;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.bRav = bRav;
            inValue.Body.utilizarDataDeInclusao = utilizarDataDeInclusao;
            return ((tempuri.org.ZaldatiaSoap)(this)).ListaVendas2Async(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.RoboListarVendasResponse tempuri.org.ZaldatiaSoap.RoboListarVendas(tempuri.org.RoboListarVendasRequest request) {
            return base.Channel.RoboListarVendas(request);
        }
        
        public tempuri.org.RoboListarVendasRS RoboListarVendas(tempuri.org.RoboListarVendasRQ request) {
            tempuri.org.RoboListarVendasRequest inValue = new tempuri.org.RoboListarVendasRequest();
            inValue.Body = new tempuri.org.RoboListarVendasRequestBody();
            inValue.Body.request = request;
            tempuri.org.RoboListarVendasResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).RoboListarVendas(inValue);
            return retVal.Body.RoboListarVendasResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.RoboListarVendasResponse> tempuri.org.ZaldatiaSoap.RoboListarVendasAsync(tempuri.org.RoboListarVendasRequest request) {
            return base.Channel.RoboListarVendasAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.RoboListarVendasResponse> RoboListarVendasAsync(tempuri.org.RoboListarVendasRQ request) {
            tempuri.org.RoboListarVendasRequest inValue = new tempuri.org.RoboListarVendasRequest();
            inValue.Body = new tempuri.org.RoboListarVendasRequestBody();
            inValue.Body.request = request;
            return ((tempuri.org.ZaldatiaSoap)(this)).RoboListarVendasAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasWintourResponse tempuri.org.ZaldatiaSoap.VendasWintour(tempuri.org.VendasWintourRequest request) {
            return base.Channel.VendasWintour(request);
        }
        
        public string VendasWintour(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasWintourRequest inValue = new tempuri.org.VendasWintourRequest();
            inValue.Body = new tempuri.org.VendasWintourRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasWintourResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasWintour(inValue);
            return retVal.Body.VendasWintourResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasWintourResponse> tempuri.org.ZaldatiaSoap.VendasWintourAsync(tempuri.org.VendasWintourRequest request) {
            return base.Channel.VendasWintourAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasWintourResponse> VendasWintourAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasWintourRequest inValue = new tempuri.org.VendasWintourRequest();
            inValue.Body = new tempuri.org.VendasWintourRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasWintourAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasWintourDataHoraResponse tempuri.org.ZaldatiaSoap.VendasWintourDataHora(tempuri.org.VendasWintourDataHoraRequest request) {
            return base.Channel.VendasWintourDataHora(request);
        }
        
        public string VendasWintourDataHora(string sUsuario, string sPassword, string dInicio, string dFinal, string hInicio, string hFim) {
            tempuri.org.VendasWintourDataHoraRequest inValue = new tempuri.org.VendasWintourDataHoraRequest();
            inValue.Body = new tempuri.org.VendasWintourDataHoraRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.hInicio = hInicio;
            inValue.Body.hFim = hFim;
            tempuri.org.VendasWintourDataHoraResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasWintourDataHora(inValue);
            return retVal.Body.VendasWintourDataHoraResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasWintourDataHoraResponse> tempuri.org.ZaldatiaSoap.VendasWintourDataHoraAsync(tempuri.org.VendasWintourDataHoraRequest request) {
            return base.Channel.VendasWintourDataHoraAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasWintourDataHoraResponse> VendasWintourDataHoraAsync(string sUsuario, string sPassword, string dInicio, string dFinal, string hInicio, string hFim) {
            tempuri.org.VendasWintourDataHoraRequest inValue = new tempuri.org.VendasWintourDataHoraRequest();
            inValue.Body = new tempuri.org.VendasWintourDataHoraRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.hInicio = hInicio;
            inValue.Body.hFim = hFim;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasWintourDataHoraAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VentasWintourClienteResponse tempuri.org.ZaldatiaSoap.VentasWintourCliente(tempuri.org.VentasWintourClienteRequest request) {
            return base.Channel.VentasWintourCliente(request);
        }
        
        public string VentasWintourCliente(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VentasWintourClienteRequest inValue = new tempuri.org.VentasWintourClienteRequest();
            inValue.Body = new tempuri.org.VentasWintourClienteRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VentasWintourClienteResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VentasWintourCliente(inValue);
            return retVal.Body.VentasWintourClienteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VentasWintourClienteResponse> tempuri.org.ZaldatiaSoap.VentasWintourClienteAsync(tempuri.org.VentasWintourClienteRequest request) {
            return base.Channel.VentasWintourClienteAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VentasWintourClienteResponse> VentasWintourClienteAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VentasWintourClienteRequest inValue = new tempuri.org.VentasWintourClienteRequest();
            inValue.Body = new tempuri.org.VentasWintourClienteRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VentasWintourClienteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VentasWintourClientePorDataEHoraResponse tempuri.org.ZaldatiaSoap.VentasWintourClientePorDataEHora(tempuri.org.VentasWintourClientePorDataEHoraRequest request) {
            return base.Channel.VentasWintourClientePorDataEHora(request);
        }
        
        public string VentasWintourClientePorDataEHora(string sUsuario, string sPassword, string dInicio, string dFinal, string hInicio, string hFim) {
            tempuri.org.VentasWintourClientePorDataEHoraRequest inValue = new tempuri.org.VentasWintourClientePorDataEHoraRequest();
            inValue.Body = new tempuri.org.VentasWintourClientePorDataEHoraRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.hInicio = hInicio;
            inValue.Body.hFim = hFim;
            tempuri.org.VentasWintourClientePorDataEHoraResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VentasWintourClientePorDataEHora(inValue);
            return retVal.Body.VentasWintourClientePorDataEHoraResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VentasWintourClientePorDataEHoraResponse> tempuri.org.ZaldatiaSoap.VentasWintourClientePorDataEHoraAsync(tempuri.org.VentasWintourClientePorDataEHoraRequest request) {
            return base.Channel.VentasWintourClientePorDataEHoraAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VentasWintourClientePorDataEHoraResponse> VentasWintourClientePorDataEHoraAsync(string sUsuario, string sPassword, string dInicio, string dFinal, string hInicio, string hFim) {
            tempuri.org.VentasWintourClientePorDataEHoraRequest inValue = new tempuri.org.VentasWintourClientePorDataEHoraRequest();
            inValue.Body = new tempuri.org.VentasWintourClientePorDataEHoraRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.hInicio = hInicio;
            inValue.Body.hFim = hFim;
            return ((tempuri.org.ZaldatiaSoap)(this)).VentasWintourClientePorDataEHoraAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasSisavResponse tempuri.org.ZaldatiaSoap.VendasSisav(tempuri.org.VendasSisavRequest request) {
            return base.Channel.VendasSisav(request);
        }
        
        public string VendasSisav(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasSisavRequest inValue = new tempuri.org.VendasSisavRequest();
            inValue.Body = new tempuri.org.VendasSisavRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasSisavResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasSisav(inValue);
            return retVal.Body.VendasSisavResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasSisavResponse> tempuri.org.ZaldatiaSoap.VendasSisavAsync(tempuri.org.VendasSisavRequest request) {
            return base.Channel.VendasSisavAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasSisavResponse> VendasSisavAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasSisavRequest inValue = new tempuri.org.VendasSisavRequest();
            inValue.Body = new tempuri.org.VendasSisavRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasSisavAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasSisavNOVOResponse tempuri.org.ZaldatiaSoap.VendasSisavNOVO(tempuri.org.VendasSisavNOVORequest request) {
            return base.Channel.VendasSisavNOVO(request);
        }
        
        public string VendasSisavNOVO(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal, string localizador, string bilhete) {
            tempuri.org.VendasSisavNOVORequest inValue = new tempuri.org.VendasSisavNOVORequest();
            inValue.Body = new tempuri.org.VendasSisavNOVORequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.localizador = localizador;
            inValue.Body.bilhete = bilhete;
            tempuri.org.VendasSisavNOVOResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasSisavNOVO(inValue);
            return retVal.Body.VendasSisavNOVOResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasSisavNOVOResponse> tempuri.org.ZaldatiaSoap.VendasSisavNOVOAsync(tempuri.org.VendasSisavNOVORequest request) {
            return base.Channel.VendasSisavNOVOAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasSisavNOVOResponse> VendasSisavNOVOAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal, string localizador, string bilhete) {
            tempuri.org.VendasSisavNOVORequest inValue = new tempuri.org.VendasSisavNOVORequest();
            inValue.Body = new tempuri.org.VendasSisavNOVORequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            inValue.Body.localizador = localizador;
            inValue.Body.bilhete = bilhete;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasSisavNOVOAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.RoboVendasSisavResponse tempuri.org.ZaldatiaSoap.RoboVendasSisav(tempuri.org.RoboVendasSisavRequest request) {
            return base.Channel.RoboVendasSisav(request);
        }
        
        public tempuri.org.RoboVendasSisavRS RoboVendasSisav(tempuri.org.RoboVendasSisavRQ request) {
            tempuri.org.RoboVendasSisavRequest inValue = new tempuri.org.RoboVendasSisavRequest();
            inValue.Body = new tempuri.org.RoboVendasSisavRequestBody();
            inValue.Body.request = request;
            tempuri.org.RoboVendasSisavResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).RoboVendasSisav(inValue);
            return retVal.Body.RoboVendasSisavResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.RoboVendasSisavResponse> tempuri.org.ZaldatiaSoap.RoboVendasSisavAsync(tempuri.org.RoboVendasSisavRequest request) {
            return base.Channel.RoboVendasSisavAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.RoboVendasSisavResponse> RoboVendasSisavAsync(tempuri.org.RoboVendasSisavRQ request) {
            tempuri.org.RoboVendasSisavRequest inValue = new tempuri.org.RoboVendasSisavRequest();
            inValue.Body = new tempuri.org.RoboVendasSisavRequestBody();
            inValue.Body.request = request;
            return ((tempuri.org.ZaldatiaSoap)(this)).RoboVendasSisavAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasRegenteAereoResponse tempuri.org.ZaldatiaSoap.VendasRegenteAereo(tempuri.org.VendasRegenteAereoRequest request) {
            return base.Channel.VendasRegenteAereo(request);
        }
        
        public tempuri.org.ArrayOfString[] VendasRegenteAereo(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRegenteAereoRequest inValue = new tempuri.org.VendasRegenteAereoRequest();
            inValue.Body = new tempuri.org.VendasRegenteAereoRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasRegenteAereoResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteAereo(inValue);
            return retVal.Body.VendasRegenteAereoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasRegenteAereoResponse> tempuri.org.ZaldatiaSoap.VendasRegenteAereoAsync(tempuri.org.VendasRegenteAereoRequest request) {
            return base.Channel.VendasRegenteAereoAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasRegenteAereoResponse> VendasRegenteAereoAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRegenteAereoRequest inValue = new tempuri.org.VendasRegenteAereoRequest();
            inValue.Body = new tempuri.org.VendasRegenteAereoRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteAereoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasRegenteHotelResponse tempuri.org.ZaldatiaSoap.VendasRegenteHotel(tempuri.org.VendasRegenteHotelRequest request) {
            return base.Channel.VendasRegenteHotel(request);
        }
        
        public tempuri.org.ArrayOfString[] VendasRegenteHotel(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRegenteHotelRequest inValue = new tempuri.org.VendasRegenteHotelRequest();
            inValue.Body = new tempuri.org.VendasRegenteHotelRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasRegenteHotelResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteHotel(inValue);
            return retVal.Body.VendasRegenteHotelResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasRegenteHotelResponse> tempuri.org.ZaldatiaSoap.VendasRegenteHotelAsync(tempuri.org.VendasRegenteHotelRequest request) {
            return base.Channel.VendasRegenteHotelAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasRegenteHotelResponse> VendasRegenteHotelAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRegenteHotelRequest inValue = new tempuri.org.VendasRegenteHotelRequest();
            inValue.Body = new tempuri.org.VendasRegenteHotelRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteHotelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasRegenteCarroResponse tempuri.org.ZaldatiaSoap.VendasRegenteCarro(tempuri.org.VendasRegenteCarroRequest request) {
            return base.Channel.VendasRegenteCarro(request);
        }
        
        public tempuri.org.ArrayOfString[] VendasRegenteCarro(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRegenteCarroRequest inValue = new tempuri.org.VendasRegenteCarroRequest();
            inValue.Body = new tempuri.org.VendasRegenteCarroRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            tempuri.org.VendasRegenteCarroResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteCarro(inValue);
            return retVal.Body.VendasRegenteCarroResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasRegenteCarroResponse> tempuri.org.ZaldatiaSoap.VendasRegenteCarroAsync(tempuri.org.VendasRegenteCarroRequest request) {
            return base.Channel.VendasRegenteCarroAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasRegenteCarroResponse> VendasRegenteCarroAsync(string sUsuario, string sPassword, System.DateTime dInicio, System.DateTime dFinal) {
            tempuri.org.VendasRegenteCarroRequest inValue = new tempuri.org.VendasRegenteCarroRequest();
            inValue.Body = new tempuri.org.VendasRegenteCarroRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.dInicio = dInicio;
            inValue.Body.dFinal = dFinal;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteCarroAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasWoofficePorLocalizadorResponse tempuri.org.ZaldatiaSoap.VendasWoofficePorLocalizador(tempuri.org.VendasWoofficePorLocalizadorRequest request) {
            return base.Channel.VendasWoofficePorLocalizador(request);
        }
        
        public string VendasWoofficePorLocalizador(string sUsuario, string sPassword, string Localizador, string numeroBilhete) {
            tempuri.org.VendasWoofficePorLocalizadorRequest inValue = new tempuri.org.VendasWoofficePorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendasWoofficePorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            inValue.Body.numeroBilhete = numeroBilhete;
            tempuri.org.VendasWoofficePorLocalizadorResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasWoofficePorLocalizador(inValue);
            return retVal.Body.VendasWoofficePorLocalizadorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasWoofficePorLocalizadorResponse> tempuri.org.ZaldatiaSoap.VendasWoofficePorLocalizadorAsync(tempuri.org.VendasWoofficePorLocalizadorRequest request) {
            return base.Channel.VendasWoofficePorLocalizadorAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasWoofficePorLocalizadorResponse> VendasWoofficePorLocalizadorAsync(string sUsuario, string sPassword, string Localizador, string numeroBilhete) {
            tempuri.org.VendasWoofficePorLocalizadorRequest inValue = new tempuri.org.VendasWoofficePorLocalizadorRequest();
            inValue.Body = new tempuri.org.VendasWoofficePorLocalizadorRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Localizador = Localizador;
            inValue.Body.numeroBilhete = numeroBilhete;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasWoofficePorLocalizadorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasAppsResponse tempuri.org.ZaldatiaSoap.VendasApps(tempuri.org.VendasAppsRequest request) {
            return base.Channel.VendasApps(request);
        }
        
        public string VendasApps(string sUsuario, string sPassword, int Id, int iConteudo, bool Cancelamento, bool bRav) {
            tempuri.org.VendasAppsRequest inValue = new tempuri.org.VendasAppsRequest();
            inValue.Body = new tempuri.org.VendasAppsRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.Cancelamento = Cancelamento;
            inValue.Body.bRav = bRav;
            tempuri.org.VendasAppsResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasApps(inValue);
            return retVal.Body.VendasAppsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasAppsResponse> tempuri.org.ZaldatiaSoap.VendasAppsAsync(tempuri.org.VendasAppsRequest request) {
            return base.Channel.VendasAppsAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasAppsResponse> VendasAppsAsync(string sUsuario, string sPassword, int Id, int iConteudo, bool Cancelamento, bool bRav) {
            tempuri.org.VendasAppsRequest inValue = new tempuri.org.VendasAppsRequest();
            inValue.Body = new tempuri.org.VendasAppsRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.Cancelamento = Cancelamento;
            inValue.Body.bRav = bRav;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasAppsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasCoinfoResponse tempuri.org.ZaldatiaSoap.VendasCoinfo(tempuri.org.VendasCoinfoRequest request) {
            return base.Channel.VendasCoinfo(request);
        }
        
        public string VendasCoinfo(string sUsuario, string sPassword, int Id, int iConteudo, bool Cancelamento, string sDiretorio) {
            tempuri.org.VendasCoinfoRequest inValue = new tempuri.org.VendasCoinfoRequest();
            inValue.Body = new tempuri.org.VendasCoinfoRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.Cancelamento = Cancelamento;
            inValue.Body.sDiretorio = sDiretorio;
            tempuri.org.VendasCoinfoResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasCoinfo(inValue);
            return retVal.Body.VendasCoinfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasCoinfoResponse> tempuri.org.ZaldatiaSoap.VendasCoinfoAsync(tempuri.org.VendasCoinfoRequest request) {
            return base.Channel.VendasCoinfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasCoinfoResponse> VendasCoinfoAsync(string sUsuario, string sPassword, int Id, int iConteudo, bool Cancelamento, string sDiretorio) {
            tempuri.org.VendasCoinfoRequest inValue = new tempuri.org.VendasCoinfoRequest();
            inValue.Body = new tempuri.org.VendasCoinfoRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.Cancelamento = Cancelamento;
            inValue.Body.sDiretorio = sDiretorio;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasCoinfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendaBennerResponse tempuri.org.ZaldatiaSoap.VendaBenner(tempuri.org.VendaBennerRequest request) {
            return base.Channel.VendaBenner(request);
        }
        
        public string VendaBenner(string usuario, string password, int id, int conteudo, bool cancelamento) {
            tempuri.org.VendaBennerRequest inValue = new tempuri.org.VendaBennerRequest();
            inValue.Body = new tempuri.org.VendaBennerRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            inValue.Body.id = id;
            inValue.Body.conteudo = conteudo;
            inValue.Body.cancelamento = cancelamento;
            tempuri.org.VendaBennerResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendaBenner(inValue);
            return retVal.Body.VendaBennerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendaBennerResponse> tempuri.org.ZaldatiaSoap.VendaBennerAsync(tempuri.org.VendaBennerRequest request) {
            return base.Channel.VendaBennerAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendaBennerResponse> VendaBennerAsync(string usuario, string password, int id, int conteudo, bool cancelamento) {
            tempuri.org.VendaBennerRequest inValue = new tempuri.org.VendaBennerRequest();
            inValue.Body = new tempuri.org.VendaBennerRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            inValue.Body.id = id;
            inValue.Body.conteudo = conteudo;
            inValue.Body.cancelamento = cancelamento;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendaBennerAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasRegenteResponse tempuri.org.ZaldatiaSoap.VendasRegente(tempuri.org.VendasRegenteRequest request) {
            return base.Channel.VendasRegente(request);
        }
        
        public string VendasRegente(string sUsuario, string sPassword, int Id, int iConteudo, bool Cancelamento, bool bRav) {
            tempuri.org.VendasRegenteRequest inValue = new tempuri.org.VendasRegenteRequest();
            inValue.Body = new tempuri.org.VendasRegenteRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.Cancelamento = Cancelamento;
            inValue.Body.bRav = bRav;
            tempuri.org.VendasRegenteResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasRegente(inValue);
            return retVal.Body.VendasRegenteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasRegenteResponse> tempuri.org.ZaldatiaSoap.VendasRegenteAsync(tempuri.org.VendasRegenteRequest request) {
            return base.Channel.VendasRegenteAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasRegenteResponse> VendasRegenteAsync(string sUsuario, string sPassword, int Id, int iConteudo, bool Cancelamento, bool bRav) {
            tempuri.org.VendasRegenteRequest inValue = new tempuri.org.VendasRegenteRequest();
            inValue.Body = new tempuri.org.VendasRegenteRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            inValue.Body.Cancelamento = Cancelamento;
            inValue.Body.bRav = bRav;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasRegenteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.VendasSalesImportResponse tempuri.org.ZaldatiaSoap.VendasSalesImport(tempuri.org.VendasSalesImportRequest request) {
            return base.Channel.VendasSalesImport(request);
        }
        
        public string VendasSalesImport(string sUsuario, string sPassword, int Id, int iConteudo) {
            tempuri.org.VendasSalesImportRequest inValue = new tempuri.org.VendasSalesImportRequest();
            inValue.Body = new tempuri.org.VendasSalesImportRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            tempuri.org.VendasSalesImportResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).VendasSalesImport(inValue);
            return retVal.Body.VendasSalesImportResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.VendasSalesImportResponse> tempuri.org.ZaldatiaSoap.VendasSalesImportAsync(tempuri.org.VendasSalesImportRequest request) {
            return base.Channel.VendasSalesImportAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.VendasSalesImportResponse> VendasSalesImportAsync(string sUsuario, string sPassword, int Id, int iConteudo) {
            tempuri.org.VendasSalesImportRequest inValue = new tempuri.org.VendasSalesImportRequest();
            inValue.Body = new tempuri.org.VendasSalesImportRequestBody();
            inValue.Body.sUsuario = sUsuario;
            inValue.Body.sPassword = sPassword;
            inValue.Body.Id = Id;
            inValue.Body.iConteudo = iConteudo;
            return ((tempuri.org.ZaldatiaSoap)(this)).VendasSalesImportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tempuri.org.SetarVendaExportadaResponse tempuri.org.ZaldatiaSoap.SetarVendaExportada(tempuri.org.SetarVendaExportadaRequest request) {
            return base.Channel.SetarVendaExportada(request);
        }
        
        public string SetarVendaExportada(string login, string senha, tempuri.org.TipoDeConteudo conteudo, int idDaVenda) {
            tempuri.org.SetarVendaExportadaRequest inValue = new tempuri.org.SetarVendaExportadaRequest();
            inValue.Body = new tempuri.org.SetarVendaExportadaRequestBody();
            inValue.Body.login = login;
            inValue.Body.senha = senha;
            inValue.Body.conteudo = conteudo;
            inValue.Body.idDaVenda = idDaVenda;
            tempuri.org.SetarVendaExportadaResponse retVal = ((tempuri.org.ZaldatiaSoap)(this)).SetarVendaExportada(inValue);
            return retVal.Body.SetarVendaExportadaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tempuri.org.SetarVendaExportadaResponse> tempuri.org.ZaldatiaSoap.SetarVendaExportadaAsync(tempuri.org.SetarVendaExportadaRequest request) {
            return base.Channel.SetarVendaExportadaAsync(request);
        }
        
        public System.Threading.Tasks.Task<tempuri.org.SetarVendaExportadaResponse> SetarVendaExportadaAsync(string login, string senha, tempuri.org.TipoDeConteudo conteudo, int idDaVenda) {
            tempuri.org.SetarVendaExportadaRequest inValue = new tempuri.org.SetarVendaExportadaRequest();
            inValue.Body = new tempuri.org.SetarVendaExportadaRequestBody();
            inValue.Body.login = login;
            inValue.Body.senha = senha;
            inValue.Body.conteudo = conteudo;
            inValue.Body.idDaVenda = idDaVenda;
            return ((tempuri.org.ZaldatiaSoap)(this)).SetarVendaExportadaAsync(inValue);
        }
    }
}
