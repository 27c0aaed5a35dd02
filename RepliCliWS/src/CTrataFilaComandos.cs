/*
 * Forwards command files to a web service. LoopingMensagens, meant to run on its own thread, reads
 * the folder and credentials from RepliCliWS.xml. On every pass it lists the *.cmd files, sends
 * each file's text through EnviaComando and deletes the file once the send returns. Passes repeat
 * after DelayComando milliseconds until another thread sets Finaliza, and the do-while makes at
 * least one pass even if it is already set. Log must be assigned before either method runs.
 * GravaLogXML is loaded only by LoopingMensagens, so EnviaComando calls made before it see false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RepliCliWS
{
    class CTrataFilaComandos
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError=true,
        CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess,
            long dwMinimumWorkingSetSize, long dwMaximumWorkingSetSize);

        //===========================
        public bool Finaliza;
        public CLog Log;

        private string IP_DC = "203.0.113.18";

        private bool GravaLogXML;

        public CTrataFilaComandos()
        {
        }

        public int EnviaComando(string Usuario, string Senha, string Dados)
        {
            int delayRetorno = -1;

            RepliCliWSCmdAux ws = new RepliCliWSCmdAux();

            Log.GravaLogNivel1(1, "EnviaComando Inicio");
            try
            {
                String ret = ws.EnviaComandos(Usuario, Senha, Dados);
                // An empty response is not logged.
                if (ret != "")
                    Log.GravaLogNivel1(1, "EnviaComando response=" + ret);
            }
            catch (Exception exp)
            {
                // Errors are logged and passed on, so the caller keeps the file for the next pass.
                Log.GravaLogNivel1(1, "EnviaComando Erro " + exp.Message);
                throw;
            }
            finally
            {
                // When GravaLogXML is on, the request and response XML are logged after both
                // success and failure.
                if (GravaLogXML)
                {
                    Log.GravaLogNivel1(1, "[transferencia] Entrada]" + ws.XmlIn);
                    Log.GravaLogNivel1(1, "[transferencia] Retorno]" + ws.XmlOut);
                }
            }
            Log.GravaLogNivel1(1, "Finalizando EnviaComando - Delay=" + delayRetorno.ToString());
            return delayRetorno;
        }

        public class CComandos
        {
            public Int64 idComando;
            public String Comando;
        }

        //Método que executa o Thread de comando
        public void LoopingMensagens()
        {
            CTrataXML cExtXML = new CTrataXML(".\\RepliCliWS.xml");
            String NmDirComandos = @"..\RepliCli\Comandos";

            try
            {
                NmDirComandos = cExtXML.LePropriedadeTipoString("/RepliCliWS/Config/NmDirComandos");
                // An empty setting falls back to the relative default, which is resolved from the
                // working directory.
                if (NmDirComandos == "")
                    NmDirComandos = @"..\RepliCli\Comandos";
            }
            catch (Exception)
            {
                NmDirComandos = @"..\RepliCli\Comandos";
            }
            
            Log.MostraMsgTela("Verificando diretorio: " + NmDirComandos);

            try
            {
                // Only the value 1 turns the XML logging on.
                GravaLogXML = cExtXML.LePropriedadeTipoInt("/RepliCliWS/Config/GravaLogXML") == 1;
            }
            catch (Exception)
            {
                GravaLogXML = false;
            }

            String Usuario = cExtXML.LePropriedadeTipoString("/RepliCliWS/Config/Usuario");
            String Senha = cExtXML.LePropriedadeTipoString("/RepliCliWS/Config/Senha");
            int DelayComando;

            try
            {
                // The setting is in seconds, so 3 gives 3000 ms. A value of 0 gives 5000 ms, and a
                // read that throws gives 10000 ms.
                DelayComando = cExtXML.LePropriedadeTipoInt("/RepliCliWS/Config/DelayComandos") * 1000;
                if (DelayComando == 0)
                    DelayComando = 5000;
            }
            catch (Exception)
            {
                DelayComando = 10000;
            }

            do
            {
                //Verifica os comandos não executados
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(NmDirComandos);

                    // The list is taken once per pass, in name order as Windows lists it. Files that
                    // arrive later wait for the next pass.
                    FileInfo[] comandos = dir.GetFiles("*.cmd");
                    // Ordinal comparison orders by character codes, independent of culture: 10.cmd
                    // comes before 9.cmd, and A.cmd before a.cmd.
                    Array.Sort(comandos, (a, b) => string.CompareOrdinal(a.Name, b.Name));

                    System.Threading.Thread.Sleep(1000);
                    foreach (FileInfo file in comandos)
                    {
                        // This screen message is shown even for files skipped below once Finaliza
                        // is set.
                        Log.MostraMsgTela("Processando arquivo: " + file.Name);
                        // Setting Finaliza in the middle of a pass stops the sending, and the
                        // remaining files stay in the folder.
                        if (!Finaliza)
                        {
                            Log.GravaLogNivel1(1, "Processando arquivo: " + file.Name);
                            // The whole file is decoded as UTF-7 and sent as a single text.
                            String texto = System.IO.File.ReadAllText(NmDirComandos + "\\" + file.Name, System.Text.Encoding.UTF7);

                            EnviaComando(Usuario, Senha, texto);

                            System.Threading.Thread.Sleep(500);
                            Log.MostraMsgTela("Removendo arquivo: " + file.Name);
                            // If the read or the send throws, the file stays and is retried on the
                            // next pass.
                            // If the delete throws, it is sent again on the next pass.
                            file.Delete();
                        }
                    }
                }
                catch (Exception exp)
                {
                    // An error on any file ends the current pass, so the later files in the list
                    // wait for the next pass. A missing folder also ends up here and is retried
                    // after the delay.
                    Log.MostraMsgTela("Erro verificando diretorio de arquivos (" + NmDirComandos + ") " + exp.Message);
                    Log.GravaLogNivel1(1, "Erro verificando diretorio de arquivos (" + NmDirComandos + ")" + exp.Message);
                }
                //Tempo de varredura
                System.Threading.Thread.Sleep(DelayComando);
            } while (!Finaliza);
        }

    }
}
