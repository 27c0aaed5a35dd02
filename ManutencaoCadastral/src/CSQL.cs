/*
 * Wraps one SQL Server connection. Conecta builds the connection string and opens conn, and the
 * Exec methods run command text on that connection, logging each statement at level 5 and each
 * error at level 1 through Log. Conecta, ExecSqlCmd and ExecSqlRetLong terminate the whole process
 * on any exception. ExecSqlCmdNaoDerruba instead logs the error and returns -1, so the caller can
 * carry on. Log must be assigned and Conecta must succeed before any Exec method is used, since
 * they all share conn.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace ManutencaoCadastral
{
    class CSQL
    {

        public SqlConnection conn;
        /// <summary>
        /// Must be assigned by the caller before use, because every error path writes through it.
        /// </summary>
        public CLog Log;
        /// <summary>
        /// Captured at construction and used to end the application when a connection or statement
        /// fails.
        /// </summary>
        public System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();

        ~CSQL()
        {

        }

        //--------------------------------------------------------------------
        // Conecta ao SQL SERVER
        //--------------------------------------------------------------------
        public int Conecta(string szDbName, string szUserName, string szPassWord, string szIPServidor)
        {
            int				iRet;
            string			szConnection;

            iRet = -1;

            // The builder quotes each value, so a semicolon in the password cannot break the
            // connection string; null arguments become empty values.
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            // With this set to false, the password is not exposed through conn.ConnectionString
            // once the connection is open.
            csb.PersistSecurityInfo = false;
            csb.UserID = szUserName ?? "";
            csb.Password = szPassWord ?? "";
            csb.InitialCatalog = szDbName ?? "";
            csb.DataSource = szIPServidor ?? "";
            szConnection = csb.ConnectionString;
            ///////////////////
            try
            {
                conn = new SqlConnection(szConnection); // Cria o objeto com os parametros acima
                conn.Open();                    // Abre a conexao
                iRet = 0;                       // Conectou com sucesso
            }
            catch (System.Exception ex)
            {
                
                iRet = -1;
                Log.GravaLogNivel1(1, "Erro conectando banco " + szIPServidor + " error=" + ex.Message);
                // A failed connection ends the application instead of handing the caller an object
                // with no usable conn.
                currentProcess.Kill();

            }


            return iRet;
        }


        /*************************************************************************/
        // Executa o comando de SQL para modificacao
        /*************************************************************************/
        public int ExecSqlCmd(string strCmd)
        {
            int		linhasAfetadas;
            linhasAfetadas = -1;

            try
            {
                // The statement text reaches the log only when NivelLog is 5 or higher.
                Log.GravaLogNivel1(5, "[ExecSqlCmd]" + strCmd);


                SqlCommand com = new SqlCommand(strCmd, conn);
                // For UPDATE, INSERT and DELETE this is the number of rows affected; for other
                // statements it is -1.
                linhasAfetadas = com.ExecuteNonQuery();

            }
            catch (System.Exception ex)
            {
                Log.GravaLogNivel1(1, "[ExecSqlCmd - ERRO]" + ex.Message);
                Log.GravaLogNivel1(1, "[ExecSqlCmd - ERRO]" + strCmd);
                linhasAfetadas = -1;
                currentProcess.Kill();
            }

            return linhasAfetadas;
        }
        /*************************************************************************/
        // Executa o comando de SQL para modificacao com retorno de long
        /*************************************************************************/
        public Int64 ExecSqlRetLong(string strCmd)
        {
            SqlDataReader dr = null;
            Int64 Id = -1;
            try
            {
                Log.GravaLogNivel1(5, "[ExecSqlCmd]" + strCmd);
                SqlCommand com = new SqlCommand(strCmd, conn);
                // Allows 180 seconds instead of the default 30.
                com.CommandTimeout = 180;
                dr = com.ExecuteReader();
                // Only the first column of the first row is read; when there are no rows, the
                // result stays -1.
                if (dr.Read())
                {
                    // Converting through text accepts both int and bigint columns; a value of 42
                    // yields 42.
                    Id = Int64.Parse(dr[0].ToString());
                }
            }
            catch (System.Exception ex)
            {
                Log.GravaLogNivel1(1, "[ExecSqlRetLong - ERRO]" + ex.Message);
                Log.GravaLogNivel1(1, "[ExecSqlRetLong - ERRO]" + strCmd);
                Id = -1;
                currentProcess.Kill();
            }
            finally
            {
                if (dr != null)
                {
                    // Closing the reader in finally frees conn for the next command, because by
                    // default a connection allows only one open reader.
                    dr.Close();
                }
            }
            return Id;
        }
        /*************************************************************************/
        // Executa o comando de SQL para modificacao sem encerrar a aplicacao em caso de erro
        /*************************************************************************/
        public int ExecSqlCmdNaoDerruba(string strCmd)
        {
            int		linhasAfetadas;
            linhasAfetadas = -1;
            
            try
            {
                Log.GravaLogNivel1(5, "[ExecSqlCmdNaoDerruba]" + strCmd);

                SqlCommand com = new SqlCommand(strCmd, conn);
                linhasAfetadas = com.ExecuteNonQuery();

            }
            catch (System.Exception ex)
            {
                Log.GravaLogNivel1(1, "[ExecSqlCmdNaoDerruba - ERRO]" + ex.Message);
                Log.GravaLogNivel1(1, "[ExecSqlCmdNaoDerruba - ERRO]" + strCmd);            
                // Unlike ExecSqlCmd, the failure is reported as -1 and the process keeps running.
                linhasAfetadas = -1;

            }

            return linhasAfetadas;
        }
    }

}
