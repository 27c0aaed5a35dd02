-- tDiagnostico: uma linha por programa com a carga, a versão e a última atualização (heartbeat)
create table tDiagnostico (
    CodigoPrograma int not null primary key,
    DataHoraUltimaAtualizacao datetime null,
    DataHoraCarga datetime null,
    Versao varchar(50) null,
    Ativo bit not null default 0
);

-- Linha do RepliCliWS (Diagnostico/CodigoPrograma em RepliCliWS.xml)
insert into tDiagnostico (CodigoPrograma, Ativo) values (1, 0);
