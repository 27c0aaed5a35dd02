/*
 * Runs the same checks against the CLog of each program: level filtering, moving to the next
 * indexed file when the size limit is reached, wrapping after QtMaxLog, and writing raw XML to a
 * file of its own. Each test starts in a fresh temporary folder built by NovaPasta.
 */
extern alias MC;
using System;
using System.IO;
using System.Xml;
using Xunit;
using static Testes.Ambiente;

namespace Testes
{
    public class TestesCLog
    {
        //O CLog de cada programa: nível, rodízio dos arquivos e índice salvo nas configurações
        [Theory]
        [InlineData("RepliCliWS", "LogRepliCliWS")]
        [InlineData("ManutencaoCadastral", "LogManutencaoCadastral")]
        public void GravaLogNivel1FiltraERodaOsArquivos(string programa, string nmLog)
        {
            NovaPasta(programa, 3, 100, "");
            // dynamic lets one test body drive two unrelated CLog types; values read from it are
            // cast so that Assert.Equal gets typed arguments.
            Func<dynamic> novoLog = () => programa == "RepliCliWS" ? (object)new RepliCliWS.CLog() : new MC::ManutencaoCadastral.CLog();
            Func<string> indiceSalvo = () => { XmlDocument xml = new XmlDocument(); xml.Load(programa + ".xml"); return xml.SelectSingleNode("//IndiceLog").InnerText; };
            // A file left at index 2 shows whether moving into an index empties its old contents
            // first.
            File.WriteAllText(nmLog + "02.log", "antigo");
            dynamic log = novoLog();

            log.GravaLogNivel1((short)4, "acima do nivel");
            log.GravaLogNivel1((short)3, new string('a', 30));
            log.GravaLogNivel1((short)1, new string('b', 30));
            // File 02 may still hold only the old text: the level 4 line is dropped, and the level
            // 3 and level 1 lines stay in file 01.
            Assert.Equal("", LeArquivo(nmLog + "02.log").Replace("antigo", ""));
            Assert.DoesNotContain("acima do nivel", LeArquivo(nmLog + "01.log"));

            // Two lines of about 53 bytes each, timestamp included, reach 100: the next line goes
            // to index 2, whose old file is emptied first
            log.GravaLogNivel1((short)1, "cccc");
            string arquivo02 = LeArquivo(nmLog + "02.log");
            Assert.Contains("cccc", arquivo02);
            Assert.DoesNotContain("antigo", arquivo02);
            Assert.Equal("2", indiceSalvo());
            // A new CLog is expected to pick up the saved index and the size of the current file,
            // so a restart keeps appending to file 02.
            dynamic outro = novoLog();
            Assert.Equal(2, (int)outro.IndiceLog);
            Assert.Equal(arquivo02.Length, (long)outro.TamLog);

            // After QtMaxLog (2) the index wraps to 1
            log.GravaLogNivel1((short)1, new string('d', 60));
            log.GravaLogNivel1((short)1, "eeee");
            Assert.Equal("1", indiceSalvo());
            Assert.DoesNotContain("aaaa", LeArquivo(nmLog + "01.log"));
            Assert.Contains("eeee", LeArquivo(nmLog + "01.log"));
        }

        [Fact]
        public void GravaLogXMLGravaOTextoEmArquivoProprio()
        {
            NovaPasta("RepliCliWS", 1, 100000, "");
            new RepliCliWS.CLog().GravaLogXML("<Envelope>dados</Envelope>");
            string[] arquivos = Directory.GetFiles(".", "LogXML*.log");
            Assert.Single(arquivos);
            Assert.Equal("<Envelope>dados</Envelope>", File.ReadAllText(arquivos[0]));
        }
    }
}
