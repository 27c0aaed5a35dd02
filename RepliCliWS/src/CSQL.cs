/*
 * Runs SQL text over a single SqlConnection and logs each command at level 5 through Log. Conecta
 * must succeed before any Exec method is called, and Log must be set beforehand because every Exec
 * method writes to it. Conecta and the three main Exec methods end the whole process on any error,
 * after logging the message and the command. Only ExecSqlCmdNaoDerruba logs, returns -1 and lets
 * the caller go on.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;

namespace RepliCliWS
{
    class CSQL
    {
        public SqlConnection conn;
        public CLog Log;
        public Process currentProcess = Process.GetCurrentProcess();

        //Metodo executado quando o objeto é destruido
        ~CSQL()
        {
        }

        //Método para conectar no SQL
        public int Conecta(string szDbName, string szUserName, string szPassWord, string szIPServidor)
        {
            int iRet = -1;
            // Persist Security Info=False keeps the password out of the connection's
            // ConnectionString once it is open. The credentials are put into the string exactly as
            // given.
            string szConnection = "Persist Security Info=False" + ";User ID=" + szUserName + ";Password=" + szPassWord + ";Initial Catalog=" + szDbName + ";Server=" + szIPServidor + ";";

            try
            {
                //Construir a Connection-String
                conn = new SqlConnection(szConnection);
                //Connection.Open()
                conn.Open();
                iRet = 0;
            }
            catch (Exception)
            {
                iRet = -1;
                // A failed connection ends the program rather than leaving conn unusable.
                currentProcess.Kill();
            }
            return iRet;
        }

        //Método para executar comandos sem retorno
        public int ExecSqlCmd(string strCmd)
        {
            int rc = -1;
            try
            {
                Log.GravaLogNivel1(5, "[ExecSqlCmd]" + strCmd);
                SqlCommand Cmd = new SqlCommand(strCmd, conn);
                // rc is the number of rows affected, for instance 0 when an update matches no row.
                rc = Cmd.ExecuteNonQuery();
            }
            catch (Exception Excecao)
            {
                Log.GravaLogNivel1(1, "[ExecSqlCmd - ERRO]" + Excecao.Message);
                Log.GravaLogNivel1(1, "[ExecSqlCmd - ERRO]" + strCmd);
                rc = -1;
                currentProcess.Kill();
            }
            return rc;
        }

        //Método para executar comandos que retornem um BIG INT
        public Int64 ExecSqlRetLong(string strCmd)
        {
            SqlDataReader reader = null;
            Int64 retorno = -1;

            try {
                Log.GravaLogNivel1(5, "[ExecSqlCmd]" + strCmd);
                SqlCommand Cmd = new SqlCommand(strCmd, conn);
                reader = Cmd.ExecuteReader();
                // Only the first column of the first row is read, and with no row the result stays
                // -1. A NULL value becomes an empty string that Int64.Parse rejects, which ends
                // the process through the catch.
                if (reader.Read())
                    retorno = Int64.Parse(reader[0].ToString());
            }
            catch (Exception Excecao)
            {
                Log.GravaLogNivel1(1, "[ExecSqlRetLong - ERRO]" + Excecao.Message);
                Log.GravaLogNivel1(1, "[ExecSqlRetLong - ERRO]" + strCmd);
                retorno = -1;
                currentProcess.Kill();
            }
            finally
            {
                // Closing the reader frees the connection for the next command, since a
                // SqlConnection allows one open reader at a time unless MARS is enabled.
                if (reader != null)
                    reader.Close();
            }
            return retorno;
        }

        //Método para executar comandos retornam uma string
        public string ExecSqlRetString(string strCmd)
        {
            SqlDataReader reader = null;
            string retorno = "";

            try
            {
                Log.GravaLogNivel1(5, "[ExecSqlCmd]" + strCmd);
                SqlCommand Cmd = new SqlCommand(strCmd, conn);
                reader = Cmd.ExecuteReader();
                // No row and a NULL value both give an empty string, so callers cannot tell them
                // apart.
                if (reader.Read())
                    retorno = reader[0].ToString();
            }
            catch (Exception Excecao)
            {
                Log.GravaLogNivel1(1, "[ExecSqlRetString - ERRO]" + Excecao.Message);
                Log.GravaLogNivel1(1, "[ExecSqlRetString - ERRO]" + strCmd);
                retorno = "";
                currentProcess.Kill();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return retorno;
        }

        //Método para executar comandos sem retorno QUE NÃO DERRUBE O APP caso de erro na execução
        public int ExecSqlCmdNaoDerruba(string strCmd)
        {
            int rc = -1;
            try
            {
                Log.GravaLogNivel1(5, "[ExecSqlCmdNaoDerruba]" + strCmd);
                SqlCommand Cmd = new SqlCommand(strCmd, conn);
                rc = Cmd.ExecuteNonQuery();
            }
            catch (Exception Excecao)
            {
                Log.GravaLogNivel1(1, "[ExecSqlCmdNaoDerruba - ERRO]" + Excecao.Message);
                Log.GravaLogNivel1(1, "[ExecSqlCmdNaoDerruba - ERRO]" + strCmd);
                // Here a failure shows only in the -1 result and the log, so the caller must check
                // it.
                rc = -1;
            }
            return rc;
        }

    }
}
