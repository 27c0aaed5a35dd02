using System;
using System.Threading;

/*
 * Mantem a tabela tDiagnostico com a data e hora da última atualização
 */

namespace RepliCliWS
{

    /// <summary>
    /// Keeps the heartbeat row in tDiagnostico for CodigoPrograma, which decides whether another
    /// copy of the program is already running.
    /// </summary>
    class CDiagnostico
    {
        public CSQL sql_princMR;

        //Configurações
        public ushort TempoAtualizacao;   //Tempo em segundos entre as atualizações
        public Int32 CodigoPrograma;      //Código do programa na tabela tDiagnostico
        public string Versao;             //Versão da DLL do RepliClient
        public bool Finaliza;             //Usada pela thread da data ultima atualização

        //Método que devolve  true se tiver outra instancia no ar (devolve false caso contrario)
        // para usar na inicialização do GE/PS (RepliCliWS.exe)
        public bool TemOutraInstanciaNoAr()
        {
            string sqlCmd;
            Int64 lDiferencaDT = 0;

            // isnull turns a never-set timestamp into -2, which no heartbeat gives (one written in the
            // same second gives 0). With no matching row, ExecSqlRetLong returns -1, and -1 passes
            // neither test below.
            sqlCmd = "select isnull(datediff(ss,DataHoraUltimaAtualizacao,GetDate()),-2) from tdiagnostico where CodigoPrograma="+ CodigoPrograma;
            lDiferencaDT = sql_princMR.ExecSqlRetLong(sqlCmd);

            //Se tiver passado um tempo maior que o permitido, ou for a primeira vez devolve false para criar o outro GE/PS
            if (lDiferencaDT == -2 || lDiferencaDT > TempoAtualizacao)
                return false;
            else
                return true;
        }


        /*Como a atualizacao se sucede a cada XXX segundos e isso trava o programa
        * esse método é normalmente executado por uma Thread*/

        //Método que atualiza o registro com a data e hora atual
        public void SetaDataHoraUltimaAtualizacao()
        {
            string sqlCmd;

            do
            {
                sqlCmd = "update tDiagnostico set DataHoraUltimaAtualizacao=GetDate() where CodigoPrograma=" + CodigoPrograma;
                sql_princMR.ExecSqlCmd(sqlCmd);
                // The fixed 10 s pause must stay below TempoAtualizacao, or a running copy looks
                // stale between beats.
                Thread.Sleep(10 * 1000);
            } while (!Finaliza);

        }

        //Método que atualiza a data e hora da carga e versão
        public void SetaDataHoraCarga()
        {
            string sqlCmd;

            // Doubling quotes keeps Versao inside the SQL literal, and a null Versao is written as
            // empty.
            sqlCmd = "update tDiagnostico set DataHoraCarga=GetDate(),versao='" + (Versao ?? "").Replace("'", "''") + "',Ativo=1 where CodigoPrograma=" + CodigoPrograma;
            sql_princMR.ExecSqlCmd(sqlCmd);
            // Clears Finaliza so a heartbeat loop started after this keeps running.
            Finaliza = false;
        }

    }
}
