/*
 * Tests RepliCliWS through its exe and its classes: the single-instance guard and its heartbeat,
 * the diagnostic row, CSQL error logging, and CTrataFilaComandos sending .cmd files to the web
 * service. Each command that arrives appears as a file in the SAIDA_WS folder. The file count
 * taken before each run limits the checks to new files.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RepliCliWS;
using Xunit;
using static Testes.Ambiente;

namespace Testes
{
    public class TestesRepliCliWS
    {
        static CSQL Conecta()
        {
            NovaPasta("RepliCliWS", 5, 100000, Banco);
            CSQL sql = new CSQL();
            sql.Log = new CLog();
            sql.Conecta("RepliCli", "sa", "senha", "127.0.0.1,14331");
            return sql;
        }

        [Fact]
        public void SegundaCopiaDoProgramaNaoSobe()
        {
            NovaPasta("RepliCliWS", 5, 100000, Banco + "<Config><NmDirComandos>Comandos</NmDirComandos><UrlWebService>" + UrlWebService
                + "</UrlWebService></Config><Diagnostico><CodigoPrograma>1</CodigoPrograma><TempoAtualizacao>30</TempoAtualizacao></Diagnostico>");
            Process primeira = Executa("RepliCliWS.exe");
            try
            {
                // The heartbeat update in the log shows the first copy is beating before the
                // second one is started.
                Assert.True(Espera(() => LeArquivo("LogRepliCliWS01.log").Contains("set DataHoraUltimaAtualizacao=GetDate()")));
                Thread.Sleep(1500);
                Process segunda = Executa("RepliCliWS.exe");
                Assert.True(segunda.WaitForExit(20000));
                Assert.Contains("Outra instancia do RepliCliWS no ar", LeArquivo("LogRepliCliWS01.log"));
                Assert.False(primeira.HasExited);
            }
            finally
            {
                primeira.Kill();
            }
        }

        [Fact]
        public void TemOutraInstanciaNoArSegueOHeartbeat()
        {
            CDiagnostico diag = new CDiagnostico();
            diag.sql_princMR = Conecta();
            diag.CodigoPrograma = 2;
            diag.TempoAtualizacao = 2;
            // With Finaliza already on, the thread started below is expected to beat only once.
            // The row then ages past TempoAtualizacao (2 s), and the last check sees no other
            // copy.
            diag.Finaliza = true;
            Assert.False(diag.TemOutraInstanciaNoAr());

            // Batida e consulta no mesmo segundo: a diferença 0 também é outra cópia no ar
            while (System.DateTime.Now.Millisecond > 500)
                Thread.Sleep(10);
            new Thread(diag.SetaDataHoraUltimaAtualizacao) { IsBackground = true }.Start();
            // The checks fall about 0.2 s, 1.5 s and 3.5 s after the beat: the first two are
            // within the 2 s interval and the last is beyond it.
            Thread.Sleep(200);
            Assert.True(diag.TemOutraInstanciaNoAr());
            Thread.Sleep(1300);
            Assert.True(diag.TemOutraInstanciaNoAr());
            Thread.Sleep(2000);
            Assert.False(diag.TemOutraInstanciaNoAr());
        }

        [Fact]
        public void SetaDataHoraCargaGravaVersaoEAtivo()
        {
            CDiagnostico diag = new CDiagnostico();
            diag.sql_princMR = Conecta();
            diag.CodigoPrograma = 3;
            // The quotes in the version check that the text is stored unchanged.
            diag.Versao = "1.0 'beta'";
            diag.SetaDataHoraCarga();
            Assert.Equal("1.0 'beta'", diag.sql_princMR.ExecSqlRetString("select Versao from tDiagnostico where CodigoPrograma=3 and Ativo=1 and DataHoraCarga is not null"));
        }

        [Fact]
        public void ExecSqlCmdNaoDerrubaDevolveMenosUmELogaOErro()
        {
            CSQL sql = Conecta();
            Assert.Equal(-1, sql.ExecSqlCmdNaoDerruba("update tNaoExiste set x=1"));
            string log = LeArquivo("LogRepliCliWS01.log");
            Assert.Contains("[ExecSqlCmdNaoDerruba - ERRO]no such table: tNaoExiste", log);
            Assert.Contains("[ExecSqlCmdNaoDerruba - ERRO]update tNaoExiste set x=1", log);
        }

        /// <summary>
        /// Writes settings naming the commands folder, the credentials, GravaLogXML, DelayComandos
        /// and the web service address, then builds a queue that logs there. The folder Comandos is
        /// always created, even when nmDirComandos names another one.
        /// </summary>
        static CTrataFilaComandos NovaFila(string senha, int gravaLogXml, string nmDirComandos)
        {
            NovaPasta("RepliCliWS", 5, 100000, "<Config><NmDirComandos>" + nmDirComandos + "</NmDirComandos><GravaLogXML>" + gravaLogXml
                + "</GravaLogXML><Usuario>replicli</Usuario><Senha>" + senha + "</Senha><DelayComandos>1</DelayComandos><UrlWebService>"
                + UrlWebService + "</UrlWebService></Config>");
            Directory.CreateDirectory("Comandos");
            CTrataFilaComandos fila = new CTrataFilaComandos();
            fila.Log = new CLog();
            return fila;
        }

        //Uma passada de LoopingMensagens: Finaliza é ligado quando a pasta esvazia
        static void UmaPassada(CTrataFilaComandos fila)
        {
            Thread looping = new Thread(fila.LoopingMensagens);
            looping.Start();
            // The loop is stopped only after every file has left the folder; Join checks that it
            // then ends within 20 s.
            Espera(() => Directory.GetFiles("Comandos").Length == 0);
            fila.Finaliza = true;
            Assert.True(looping.Join(20000));
        }

        [Fact]
        public void ComandosChegamAoWebServiceEmOrdemEIntactos()
        {
            CTrataFilaComandos fila = NovaFila("replicli", 0, "Comandos");
            string[] textos = { "insert into tCliente values ('ação')\r\nsegunda linha", "update <tCliente> & 2" };
            // The files are written as UTF-7 and the exact texts must come back. The texts carry
            // an accent, CR LF, < and &; the CR survives because EnviaComandos sends it as &#xD;,
            // which XML line-end handling leaves alone.
            File.WriteAllText("Comandos/001.cmd", textos[0], Encoding.UTF7);
            File.WriteAllText("Comandos/002.cmd", textos[1], Encoding.UTF7);
            int antes = Directory.GetFiles(SaidaWs).Length;

            UmaPassada(fila);

            Assert.Empty(Directory.GetFiles("Comandos"));
            // The new file names, sorted, must match the texts one by one, which checks both order
            // and content.
            Assert.Equal(textos, Directory.GetFiles(SaidaWs).OrderBy(n => n).Skip(antes).Select(File.ReadAllText));
        }

        [Fact]
        public void SenhaErradaLogaARespostaEOXml()
        {
            CTrataFilaComandos fila = NovaFila("errada", 1, "Comandos");
            File.WriteAllText("Comandos/001.cmd", "comando recusado", Encoding.UTF7);
            int antes = Directory.GetFiles(SaidaWs).Length;

            UmaPassada(fila);

            // No new file arrives because the command is refused; with GravaLogXML 1, both the
            // sent envelope and the reply are logged.
            Assert.Equal(antes, Directory.GetFiles(SaidaWs).Length);
            string log = LeArquivo("LogRepliCliWS01.log");
            Assert.Contains("EnviaComando response=Erro: usuario ou senha invalidos", log);
            Assert.Contains("[transferencia] Entrada]<?xml", log);
            Assert.Contains("<Dados>comando recusado</Dados>", log);
            Assert.Contains("[transferencia] Retorno]<?xml", log);
        }

        [Fact]
        public void ComandoFicaNaPastaSeOWebServiceNaoResponde()
        {
            CTrataFilaComandos fila = NovaFila("replicli", 0, "Comandos");
            // The address changes after the queue was built. RepliCliWSCmdAux reads UrlWebService
            // in its constructor, so the new port applies wherever one is created after this line.
            File.WriteAllText("RepliCliWS.xml", File.ReadAllText("RepliCliWS.xml").Replace(":8091/", ":8092/"));
            File.WriteAllText("Comandos/001.cmd", "comando guardado", Encoding.UTF7);
            Thread looping = new Thread(fila.LoopingMensagens);
            looping.Start();
            Assert.True(Espera(() => LeArquivo("LogRepliCliWS01.log").Contains("EnviaComando Erro")));
            fila.Finaliza = true;
            Assert.True(looping.Join(20000));
            Assert.Equal("comando guardado", File.ReadAllText("Comandos/001.cmd", Encoding.UTF7));
        }

        [Fact]
        public void PastaDeComandosInexistenteELogadaSemExcecao()
        {
            CTrataFilaComandos fila = NovaFila("replicli", 0, "NaoExiste");
            // Finaliza is set first, so LoopingMensagens runs on the test thread and is expected
            // to return after logging the missing folder instead of throwing.
            fila.Finaliza = true;
            fila.LoopingMensagens();
            Assert.Contains("Erro verificando diretorio de arquivos (NaoExiste)", LeArquivo("LogRepliCliWS01.log"));
        }
    }
}
