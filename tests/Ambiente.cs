using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Os testes trocam a pasta atual do processo: um de cada vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testes
{
    /// <summary>
    /// What the tests share: the stand-ins that testa.sh starts, and a temporary current folder
    /// with the program's own settings file for each test.
    /// </summary>
    static class Ambiente
    {
        public const string Banco = "<Banco><NmBanco>RepliCli</NmBanco><Usuario>sa</Usuario><Senha>senha</Senha><Servidor>127.0.0.1,14331</Servidor></Banco>";
        public const string UrlWebService = "http://127.0.0.1:8091/RepliCliWSCmd.asmx";
        public static readonly string SaidaWs = Environment.GetEnvironmentVariable("SAIDA_WS");

        public static string NovaPasta(string programa, int nivelLog, int tamMaxLog, string extra)
        {
            string pasta = Path.Combine(Path.GetTempPath(), "testes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, programa + ".xml"), "<" + programa + "><Debug><GravaLog>1</GravaLog><NivelLog>" + nivelLog
                + "</NivelLog><IndiceLog>1</IndiceLog><TamMaxLog>" + tamMaxLog + "</TamMaxLog><QtMaxLog>2</QtMaxLog><NmDirLog>.</NmDirLog></Debug>"
                + extra + "</" + programa + ">");
            Environment.CurrentDirectory = pasta;
            return pasta;
        }

        public static string LeArquivo(string nome)
        {
            return File.Exists(nome) ? File.ReadAllText(nome) : "";
        }

        //Inicia o exe do programa sob o Mono, na pasta atual
        public static Process Executa(string exe)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe));
            info.UseShellExecute = false;
            info.WorkingDirectory = Environment.CurrentDirectory;
            return Process.Start(info);
        }

        //Espera até 20 s que a condição se cumpra
        public static bool Espera(Func<bool> condicao)
        {
            for (int i = 0; i < 200 && !condicao(); i++)
                Thread.Sleep(100);
            return condicao();
        }
    }
}
