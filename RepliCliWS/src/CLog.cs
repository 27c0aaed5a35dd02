/*
 * Writes timestamped text lines to a numbered, size-limited log file, shows messages in the main
 * window and dumps XML text to separate files. The constructor reads the Debug settings from
 * RepliCliWS.xml and picks the current file. GravaLogNivel1 then filters by level, moves to the
 * next numbered file when the running byte count reaches TamMaxLog, and appends. The index is
 * written back to the XML on each rotation, so a restart continues in the same slot. Errors while
 * writing are swallowed, so logging never throws to its callers.
 */
using System;
using System.IO;

namespace RepliCliWS
{
    class CLog
    {
        public Form1 frmPrinc;

        //Local para guardar os Logs
        public short NivelLog;
        public short GravaLog;
        public string NmDirLog;
        public short IndiceLog;
        public Int32 TamMaxLog;
        public short QtMaxLog;
        /// <summary>
        /// Running size of the current file, kept in memory so each write need not read the file's
        /// length. It starts from the existing file's length in the constructor.
        /// </summary>
        public Int64 TamLog;
        public string NmArqLog;

        //Constante de nome de logs
        public const String NM_LOG = "LogRepliCliWS";
        public const String NM_LOG_XML = "LogXML";

        //Construtor que pega os parametros do arquivo XML
        public CLog()
        {
            CTrataXML cLeXml = new CTrataXML("RepliCliWS.xml");

            GravaLog = (short)cLeXml.LePropriedadeTipoInt("/RepliCliWS/Debug/GravaLog");
            NivelLog = (short)cLeXml.LePropriedadeTipoInt("/RepliCliWS/Debug/NivelLog");
            IndiceLog = (short)cLeXml.LePropriedadeTipoInt("/RepliCliWS/Debug/IndiceLog");
            TamMaxLog = cLeXml.LePropriedadeTipoInt("/RepliCliWS/Debug/TamMaxLog");
            QtMaxLog = (short)cLeXml.LePropriedadeTipoInt("/RepliCliWS/Debug/QtMaxLog");
            NmDirLog = cLeXml.LePropriedadeTipoString("/RepliCliWS/Debug/NmDirLog");
            // The index is padded to two digits, so IndiceLog 3 gives LogRepliCliWS03.log inside
            // NmDirLog.
            NmArqLog = NmDirLog + "\\" + NM_LOG + IndiceLog.ToString("00") + ".log";

            if (File.Exists(NmArqLog))
            {
                FileInfo info = new FileInfo(NmArqLog);
                if (info.Length >= TamMaxLog)
                {
                    // Indices cycle from 1 to QtMaxLog. With QtMaxLog 5, index 5 goes back to 1
                    // and index 2 goes to 3, so the oldest slot is reused.
                    if (IndiceLog >= QtMaxLog)
                        IndiceLog = 1;
                    else
                        IndiceLog++;
                    cLeXml.GravaPropriedade("/RepliCliWS/Debug/IndiceLog", IndiceLog);
                    TamLog = 0;
                    NmArqLog = NmDirLog + "\\" + NM_LOG + IndiceLog.ToString("00") + ".log";
                    // As in GravaLogNivel1, the reused slot is emptied before writing starts.
                    File.Delete(NmArqLog);
                }
                else
                    TamLog = info.Length;
            }
        }

        //Método para escrever um texto no arquivo de log
        public void GravaLogNivel1(short Nivel, string Texto)
        {
            try
            {
                // Lower numbers are more important. With NivelLog 1 only level 1 lines are kept,
                // while CSQL's level 5 command traces need NivelLog 5 or more.
                if (Nivel <= NivelLog)
                {
                    // The limit is checked before writing, so a file can pass TamMaxLog by up to
                    // one line.
                    if (TamLog >= TamMaxLog)
                    {
                        if (IndiceLog >= QtMaxLog)
                            IndiceLog = 1;
                        else
                            IndiceLog++;
                        CTrataXML cLeXml = new CTrataXML("RepliCliWS.xml");
                        cLeXml.GravaPropriedade("/RepliCliWS/Debug/IndiceLog", IndiceLog);
                        TamLog = 0;
                        NmArqLog = NmDirLog + @"\" + NM_LOG + IndiceLog.ToString("00") + ".log";
                        if (File.Exists(NmArqLog))
                            new FileInfo(NmArqLog).Delete();
                    }
                    String linha = "[" + DateTime.Now.ToString() + "] " + Texto + Environment.NewLine;
                    File.AppendAllText(NmArqLog, linha);
                    // The count is the bytes of the whole line, timestamp and line break included.
                    TamLog += System.Text.Encoding.UTF8.GetByteCount(linha);
                }
            }
            catch (Exception) { }
        }

        public void GravaLogXML(String Texto)
        {
            try
            {
                // Each dump gets its own file named by Environment.TickCount. A second dump in the
                // same tick gets a trailing 2, giving a name ending in .log2.
                String NmArqLogXML = NmDirLog + "\\" + NM_LOG_XML + Environment.TickCount + ".log";
                GravaLogNivel1(1, "Gravando arquivo xml: " + NmArqLogXML);
                if (File.Exists(NmArqLogXML))
                {
                    NmArqLogXML = NmArqLogXML + "2";
                    GravaLogNivel1(1, "Gravando arquivo xml: " + NmArqLogXML);
                }
                File.AppendAllText(NmArqLogXML, Texto);
            }
            catch (Exception) { }
        }

        //Método para escrever o texto na janela do aplicativo
        public void MostraMsgTela(string Mensagem)
        {
            // Without a form set, screen messages are dropped silently.
            if (frmPrinc != null)
                frmPrinc.IncluiMsgLista("[" + DateTime.Now.ToString() + "] " + Mensagem);
        }

        public int MAKEWPARAM(int loWord, int hiWord)
        {
            // Packs two 16-bit values into one int: loWord 3 and hiWord 2 give 3 + 2 * 65536 =
            // 131075.
            return loWord + (hiWord * 65536);
        }

        public void MostraEvento(Int32 idVeiculo, Int32 CodigoTX, Int32 CodigoRX)
        {
            return;
        }

        public void LimpaEvento()
        {
            return;
        }
    }
}
