-- Dados dos testes, carregados pelo stand-in do SQL Server depois de tDiagnostico.sql
insert into tDiagnostico (CodigoPrograma, Ativo) values (2, 0);
insert into tDiagnostico (CodigoPrograma, Ativo) values (3, 0);
create table tTeste (Id int, Nome varchar(20));
insert into tTeste (Id, Nome) values (1, 'um');
insert into tTeste (Id, Nome) values (2, 'dois');
insert into tTeste (Id, Nome) values (3, 'tres');
