using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace tempuri.org
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "RoboVendasSisavRQ", Namespace = "http://tempuri.org/")]
    [DebuggerStepThrough()]
    public class RoboVendasSisavRQ : DefaultRQ
    {
        private int VendaIdField;
        private bool ModificarStatusDeExportacaoField;
        private bool XMLPorLocalizadorField;
        private string LocalizadorField;

        [DataMember(IsRequired = true)]
        public int VendaId
        {
            get
            {
                return VendaIdField;
            }
            set
            {
                VendaIdField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 1)]
        public bool ModificarStatusDeExportacao
        {
            get
            {
                return ModificarStatusDeExportacaoField;
            }
            set
            {
                ModificarStatusDeExportacaoField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 2)]
        public bool XMLPorLocalizador
        {
            get
            {
                return XMLPorLocalizadorField;
            }
            set
            {
                XMLPorLocalizadorField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string Localizador
        {
            get
            {
                return LocalizadorField;
            }
            set
            {
                LocalizadorField = value;
            }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "RoboListarVendasRQ", Namespace = "http://tempuri.org/")]
    [DebuggerStepThrough()]
    public class RoboListarVendasRQ : DefaultRQ
    {

        private string LocalizadorField;

        private string BilheteInicialField;

        private string BilheteFinalField;

        private System.DateTime DataInicioField;

        private System.DateTime DataFinalField;

        private int SistemaField;

        private bool ApenasNaoExportadosField;

        private bool SetarComoExportadoField;

        private bool XMLPorLocalizadorField;

        [DataMember(EmitDefaultValue = false)]
        public string Localizador
        {
            get
            {
                return this.LocalizadorField;
            }
            set
            {
                this.LocalizadorField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string BilheteInicial
        {
            get
            {
                return this.BilheteInicialField;
            }
            set
            {
                this.BilheteInicialField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string BilheteFinal
        {
            get
            {
                return this.BilheteFinalField;
            }
            set
            {
                this.BilheteFinalField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 3)]
        public System.DateTime DataInicio
        {
            get
            {
                return this.DataInicioField;
            }
            set
            {
                this.DataInicioField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 4)]
        public System.DateTime DataFinal
        {
            get
            {
                return this.DataFinalField;
            }
            set
            {
                this.DataFinalField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 5)]
        public int Sistema
        {
            get
            {
                return this.SistemaField;
            }
            set
            {
                this.SistemaField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 6)]
        public bool ApenasNaoExportados
        {
            get
            {
                return this.ApenasNaoExportadosField;
            }
            set
            {
                this.ApenasNaoExportadosField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 7)]
        public bool SetarComoExportado
        {
            get
            {
                return this.SetarComoExportadoField;
            }
            set
            {
                this.SetarComoExportadoField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 8)]
        public bool XMLPorLocalizador
        {
            get
            {
                return this.XMLPorLocalizadorField;
            }
            set
            {
                this.XMLPorLocalizadorField = value;
            }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "RoboVendasSisavRS", Namespace = "http://tempuri.org/")]
    [DebuggerStepThrough()]
    public class RoboVendasSisavRS : DefaultRS
    {

        private int SistemaField;

        private int AgenciaIdField;

        private string AgenciaCnpjField;

        private string AgenciaIdErpField;

        private string LocalizadorField;

        private System.DateTime DataEmissaoField;

        private string XmlRetornoField;

        [DataMember(IsRequired = true)]
        public int Sistema
        {
            get
            {
                return this.SistemaField;
            }
            set
            {
                this.SistemaField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 1)]
        public int AgenciaId
        {
            get
            {
                return this.AgenciaIdField;
            }
            set
            {
                this.AgenciaIdField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string AgenciaCnpj
        {
            get
            {
                return this.AgenciaCnpjField;
            }
            set
            {
                this.AgenciaCnpjField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string AgenciaIdErp
        {
            get
            {
                return this.AgenciaIdErpField;
            }
            set
            {
                this.AgenciaIdErpField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public string Localizador
        {
            get
            {
                return this.LocalizadorField;
            }
            set
            {
                this.LocalizadorField = value;
            }
        }

        [DataMember(IsRequired = true, Order = 5)]
        public System.DateTime DataEmissao
        {
            get
            {
                return this.DataEmissaoField;
            }
            set
            {
                this.DataEmissaoField = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 6)]
        public string XmlRetorno
        {
            get
            {
                return this.XmlRetornoField;
            }
            set
            {
                this.XmlRetornoField = value;
            }
        }
    }
}
