-- Schema 03: client invoices (FaturaCliente), titles (contas) and payments, title types, and the logs of invoice e-mails sent (FaturasEnviadas) and not sent (FaturasNaoEnviadas).

CREATE TABLE dbo.FaturaCliente (
    idfatura int IDENTITY(1,1) PRIMARY KEY,
    nrfatura int NULL,
    idcliente int NULL,
    idemissor int NULL,
    idunidade int NULL,
    idusuario int NULL,
    idTipotitulo int NULL,
    situacao int NULL,
    fornecedor int NULL,
    opcaoFatura int NULL,
    dtemissao datetime NULL,
    dtinicial datetime NULL,
    dtfinal datetime NULL,
    dtvencimento datetime NULL,
    dthora datetime NULL,
    dsobservacoes varchar(max) NULL,
    fldisponibilizarparacliente int NULL,
    flenviado int NULL,
    vlfatura decimal(18,2) NULL,
    vlpago decimal(18,2) NULL,
    vltotaldevido decimal(18,2) NULL,
    vltarifas decimal(18,2) NULL,
    vltaxas decimal(18,2) NULL,
    vltaxasdu decimal(18,2) NULL,
    vlrepassado decimal(18,2) NULL,
    vlccfinanciado decimal(18,2) NULL,
    vlentrada decimal(18,2) NULL,
    vlimpostos decimal(18,2) NULL,
    vlreembolsos decimal(18,2) NULL
)
GO

CREATE TABLE dbo.contas (
    idconta int IDENTITY(1,1) PRIMARY KEY,
    idtitulo int NULL,
    idparcela int NULL,
    nrparcelas int NULL,
    idsequenciaparcela int NULL,
    idvenda int NULL,
    idseqitens int NULL,
    idescala int NULL,
    idcreddev int NULL,
    idservico int NULL,
    idunidade int NULL,
    idempresa int NULL,
    idmoeda int NULL,
    idtptitulo int NULL,
    idcategoria int NULL,
    idPartida int NULL,
    idcentrocusto int NULL,
    idCartoesDaVenda int NULL,
    nrfatura int NULL,
    FaturaTemporaria varchar(50) NULL,
    tpconta int NULL,
    naberfech int NULL,
    dsoperacao varchar(50) NULL,
    dsnfautorizacao varchar(100) NULL,
    dsobservacao varchar(max) NULL,
    dtemissao datetime NULL,
    dtvencimento datetime NULL,
    vltitulo decimal(18,2) NULL,
    vltitulomo decimal(18,2) NULL,
    vlfatura decimal(18,2) NULL,
    vlfaturamo decimal(18,2) NULL
)
GO

CREATE TABLE dbo.pagamentos (
    idpagamento int IDENTITY(1,1) PRIMARY KEY,
    idconta int NULL,
    ddata datetime NULL,
    nvalor decimal(18,2) NULL
)
GO

CREATE TABLE dbo.tipotitulo (
    idtipotitulo int IDENTITY(1,1) PRIMARY KEY,
    dstipotitulo varchar(100) NULL
)
GO

CREATE TABLE dbo.FaturasEnviadas (
    idFaturaEnviada int IDENTITY(1,1) PRIMARY KEY,
    idCliente int NULL,
    fatura int NULL,
    tipoFatura varchar(50) NULL,
    email varchar(255) NULL,
    documento varchar(30) NULL,
    vencimento datetime NULL,
    dataEnvio datetime NULL,
    flvencida int NULL
)
GO

CREATE TABLE dbo.FaturasNaoEnviadas (
    idFaturaEnviada int IDENTITY(1,1) PRIMARY KEY,
    idCliente int NULL,
    fatura int NULL,
    tipoFatura varchar(50) NULL,
    email varchar(255) NULL,
    documento varchar(30) NULL,
    vencimento datetime NULL,
    dataEnvio datetime NULL
)
GO
