-- Schema 01: users (sign-in, DadosDoUsuario, commission permissions), people (clients, suppliers, guides, drivers), cities/states, the parametro table and the Error log.

CREATE TABLE dbo.Error (
    id int IDENTITY(1,1) PRIMARY KEY,
    Data varchar(30) NULL,
    mensagem varchar(max) NULL
)
GO

CREATE TABLE dbo.parametro (
    idparametro int IDENTITY(1,1) PRIMARY KEY,
    dsparametro varchar(255) NULL,
    nmparametro varchar(255) NULL,
    vlparametro varchar(255) NULL
)
GO

CREATE TABLE dbo.usuarios (
    idusuario int IDENTITY(1,1) PRIMARY KEY,
    idcidade int NULL,
    idestado int NULL,
    ididioma int NULL,
    idiomaAtual int NULL,
    idpais int NULL,
    idpessoa int NULL,
    idunidade int NULL,
    dsbairro varchar(255) NULL,
    dscomplemento varchar(255) NULL,
    dscontaemail varchar(255) NULL,
    dsemail varchar(255) NULL,
    dsendereco varchar(255) NULL,
    dsnumero varchar(255) NULL,
    dssenha varchar(255) NULL,
    dssenhaemail varchar(255) NULL,
    dstelefone varchar(255) NULL,
    dsurlassinatura varchar(255) NULL,
    dtnascimento datetime NULL,
    dtvalidade datetime NULL,
    flativo bit NULL,
    flcaixa int NULL,
    flliberaexterno bit NULL,
    flliberaws bit NULL,
    flsangriahr int NULL,
    flsangriavl int NULL,
    fltodastransacoestelevendas bit NULL,
    flvisualizavendaoutros int NULL,
    hrsangria datetime NULL,
    metadaunidade int NULL,
    nFormaCom int NULL,
    nmusuario varchar(255) NULL,
    nmusuariomed varchar(255) NULL,
    npercomissao1 decimal(18,2) NULL,
    npercomissao2 decimal(18,2) NULL,
    npercomissao3 decimal(18,2) NULL,
    npercomissao4 decimal(18,2) NULL,
    npercomissao5 decimal(18,2) NULL,
    npercomissao6 decimal(18,2) NULL,
    npercomissao7 decimal(18,2) NULL,
    npercomissao8 decimal(18,2) NULL,
    nPerVale decimal(18,2) NULL,
    nPerValeMensal decimal(18,2) NULL,
    nquota1 decimal(18,2) NULL,
    nquota2 decimal(18,2) NULL,
    nquota3 decimal(18,2) NULL,
    nquota4 decimal(18,2) NULL,
    nquota5 decimal(18,2) NULL,
    nquota6 decimal(18,2) NULL,
    nquota7 decimal(18,2) NULL,
    nquota8 decimal(18,2) NULL,
    porgegiaopais int NULL,
    porregiaopais int NULL,
    regioescomissionaveis varchar(255) NULL,
    unidadescomissionaveis varchar(255) NULL,
    vlfundo decimal(18,2) NULL,
    vlminimocaixa decimal(18,2) NULL,
    vlminimocaixaa decimal(18,2) NULL,
    VlSalarioMensal decimal(18,2) NULL,
    vlsangria decimal(18,2) NULL,
    nSistema int NULL,
    percentualMaximoDesconto decimal(18,2) NULL,
    idcidades varchar(255) NULL
)
GO

CREATE TABLE dbo.usuariospermissoes (
    idusuariopermissao int IDENTITY(1,1) PRIMARY KEY,
    idusuario int NULL,
    tipovenda varchar(255) NULL,
    nClassificacao varchar(50) NULL
)
GO

CREATE TABLE dbo.pessoas (
    idPessoa int IDENTITY(1,1) PRIMARY KEY,
    dsRazao varchar(255) NULL,
    dsNome varchar(255) NULL,
    nmfantasia varchar(255) NULL,
    idCategoria varchar(100) NULL,
    tppessoa varchar(10) NULL,
    dscnpjcpf varchar(20) NULL,
    documento varchar(20) NULL,
    dsEmail varchar(255) NULL,
    dsemailfinanceiro varchar(255) NULL,
    dsTelefones varchar(255) NULL,
    dsEndereco varchar(255) NULL,
    nrnumero varchar(20) NULL,
    dsbairro varchar(255) NULL,
    dscep varchar(10) NULL,
    idCidade int NULL,
    idunidade int NULL,
    dsBancoDeposito varchar(100) NULL,
    nBancoDepositoDig int NULL,
    dsAgenciaDeposito varchar(50) NULL,
    nAgenciaDepositoDig int NULL,
    dsContaDeposito varchar(50) NULL,
    nContaDepositoDig int NULL,
    dsTitularContaDeposito varchar(255) NULL,
    dsDocumentoContaDeposito varchar(20) NULL
)
GO

CREATE TABLE dbo.cidades (
    IdCidade int IDENTITY(1,1) PRIMARY KEY,
    dsNome varchar(255) NULL,
    IdEstado int NULL
)
GO

CREATE TABLE dbo.estados (
    IdEstado int IDENTITY(1,1) PRIMARY KEY,
    dsestado varchar(50) NULL
)
GO
