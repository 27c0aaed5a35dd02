/*
 * Tests ManutencaoCadastral through its exe and through its classes reached by the MC alias. The
 * tests cover the logged startup and connection, a failed login ending the process, the values
 * CSQL returns, error logging without an exception, and MostraMsgTela. Conecta builds a fresh
 * folder and a connected CSQL for each test that needs one.
 */
extern alias MC;
using System.Diagnostics;
using MC::ManutencaoCadastral;
using Xunit;
using static Testes.Ambiente;

namespace Testes
{
    public class TestesManutencaoCadastral
    {
        static CSQL Conecta()
        {
            NovaPasta("ManutencaoCadastral", 5, 100000, Banco);
            CSQL sql = new CSQL();
            sql.Log = new CLog();
            sql.Conecta("RepliCli", "sa", "senha", "127.0.0.1,14331");
            return sql;
        }

        [Fact]
        public void ProgramaSobeEConecta()
        {
            NovaPasta("ManutencaoCadastral", 5, 100000, Banco);
            Process programa = Executa("ManutencaoCadastral.exe");
            try
            {
                // Espera polls for up to 20 s because the exe runs on its own. The startup line is
                // logged before the connection line, so it can be checked once the connection line
                // appears.
                Assert.True(Espera(() => LeArquivo("LogManutencaoCadastral01.log").Contains("Banco conectado: 127.0.0.1,14331")));
                Assert.Contains("ManutencaoCadastral iniciado", LeArquivo("LogManutencaoCadastral01.log"));
            }
            finally
            {
                // Kill is needed because the program stays in Application.Run until its window
                // closes.
                programa.Kill();
            }
        }

        [Fact]
        public void SenhaErradaDerrubaOPrograma()
        {
            NovaPasta("ManutencaoCadastral", 5, 100000, Banco.Replace("<Senha>senha</Senha>", "<Senha>errada</Senha>"));
            Process programa = Executa("ManutencaoCadastral.exe");
            // When the login fails, the process is expected to end on its own within 20 s and
            // leave the error in its log.
            Assert.True(programa.WaitForExit(20000));
            Assert.Contains("Erro conectando banco 127.0.0.1,14331 error=Login failed for user 'sa'.", LeArquivo("LogManutencaoCadastral01.log"));
        }

        [Fact]
        public void ExecSqlCmdEExecSqlRetLongDevolvemOsValoresDoBanco()
        {
            CSQL sql = Conecta();
            // ExecSqlCmd is expected to return the affected row count, 2 for Id>=2. ExecSqlRetLong
            // is expected to return the first column of the first row (Id 3), or -1 when no row
            // matches.
            Assert.Equal(2, sql.ExecSqlCmd("update tTeste set Nome=Nome where Id>=2"));
            Assert.Equal(3, sql.ExecSqlRetLong("select Id, Nome from tTeste where Nome='tres'"));
            Assert.Equal(-1, sql.ExecSqlRetLong("select Id from tTeste where Nome='quatro'"));
            // Uma consulta de mais de 30 s (o padrão do SqlCommand) cabe nos 180 s de ExecSqlRetLong
            Assert.Equal(3, sql.ExecSqlRetLong("waitfor delay '00:00:31' select Id from tTeste where Nome='tres'"));
        }

        [Fact]
        public void ExecSqlCmdNaoDerrubaDevolveMenosUmELogaOErro()
        {
            CSQL sql = Conecta();
            Assert.Equal(-1, sql.ExecSqlCmdNaoDerruba("update tNaoExiste set x=1"));
            string log = LeArquivo("LogManutencaoCadastral01.log");
            Assert.Contains("[ExecSqlCmdNaoDerruba - ERRO]no such table: tNaoExiste", log);
            Assert.Contains("[ExecSqlCmdNaoDerruba - ERRO]update tNaoExiste set x=1", log);
        }

        [Fact]
        public void MostraMsgTelaPoeALinhaNaJanelaENoLog()
        {
            NovaPasta("ManutencaoCadastral", 1, 100000, "");
            CLog log = new CLog();
            // MC::Form1 selects the ManutencaoCadastral copy of the global Form1 class.
            log.frmPrinc = new MC::Form1();
            log.MostraMsgTela("mensagem na tela");
            Assert.EndsWith("] mensagem na tela", (string)log.frmPrinc.lstMensagens.Items[0]);
            Assert.Contains("mensagem na tela", LeArquivo("LogManutencaoCadastral01.log"));
        }
    }
}
