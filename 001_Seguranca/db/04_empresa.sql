-- Schema 04: companies and units: API (cAPI), EmpresaAPI (cEmpresaAPI: CNPJ -> name and IPs), Empresas (cEmpresa; the company of a unit)
-- and unidades (units joined by the sales/invoice SQL, incl. invoice e-mail texts, and by cUnidade.ListaDadosEmpresa).

CREATE TABLE dbo.API (
    idapi int IDENTITY(1,1) PRIMARY KEY,
    ativo bit NULL,
    cnpj varchar(20) NULL,
    empresa varchar(255) NULL,
    url varchar(255) NULL
)
GO

CREATE TABLE dbo.EmpresaAPI (
    idEmpresaAPI int IDENTITY(1,1) PRIMARY KEY,
    Nome varchar(255) NULL,
    cnpj varchar(20) NULL,
    IpExterno varchar(50) NULL,
    IpInterno varchar(50) NULL,
    ativo bit NULL
)
GO

CREATE TABLE dbo.Empresas (
    IdEmpresa int IDENTITY(1,1) PRIMARY KEY,
    dsRazao varchar(255) NULL,
    dsCnpj varchar(20) NULL,
    dsAbav varchar(50) NULL,
    dsIata varchar(50) NULL,
    dsEndereco varchar(255) NULL,
    nrnumero varchar(20) NULL,
    dscomplemento varchar(255) NULL,
    dsBairro varchar(255) NULL,
    nrcep varchar(10) NULL,
    idCidade int NULL,
    dsTelefones varchar(100) NULL,
    dsEmail varchar(255) NULL,
    dsSite varchar(255) NULL,
    dsCaminhoLogo varchar(255) NULL,
    dsCaminhoAssinatura varchar(255) NULL,
    dsmensagem varchar(255) NULL
)
GO

CREATE TABLE dbo.unidades (
    idunidade int IDENTITY(1,1) PRIMARY KEY,
    idempresa int NULL,
    nmunidade varchar(255) NULL,
    dsIncricaoMunicipal varchar(50) NULL,
    dsrazaosocial varchar(255) NULL,
    dscnpj varchar(20) NULL,
    dsendereco varchar(255) NULL,
    dsnumero varchar(20) NULL,
    dsbairro varchar(255) NULL,
    dscep varchar(10) NULL,
    idcidade int NULL,
    dstelefone varchar(100) NULL,
    dsemail varchar(255) NULL,
    dslogo varchar(255) NULL,
    dsmensagem varchar(255) NULL,
    body varchar(max) NULL,
    assuntoFaturaVencida varchar(255) NULL,
    bodyFaturaVencida varchar(max) NULL
)
GO
