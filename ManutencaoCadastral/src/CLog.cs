/*
 * Keeps a rotating set of numbered text log files, with directory, size limit, file count, current
 * index and verbosity read from ManutencaoCadastral.xml. The constructor picks the current file
 * and measures it, rotating at once if it is already full. GravaLogNivel1 appends timestamped
 * lines, counts their size in memory, rotates when the limit is reached and writes the new index
 * back to the XML. MostraMsgTela also shows the message on the main form when frmPrinc has been
 * set.
 */
using System;
using System.Windows.Forms;

namespace ManutencaoCadastral
{
    class CLog
    {
        /// <summary>
        /// Optional; while it is null, MostraMsgTela only writes to the file.
        /// </summary>
        public Form1   frmPrinc;
        /// <summary>
        /// Highest level written: a call with a larger Nivel is dropped, so 1 is the most important
        /// level and larger numbers are more detailed.
        /// </summary>
        public Int16   NivelLog;
        public Int16   GravaLog;
        public string  NmDirLog;
        /// <summary>
        /// One-based number of the file being written; after QtMaxLog it wraps back to 1.
        /// </summary>
        public Int16   IndiceLog;
        public int     TamMaxLog;
        public Int16   QtMaxLog;
        /// <summary>
        /// Bytes in the current file as counted by this instance, checked against TamMaxLog before
        /// each write.
        /// </summary>
        public Int64   TamLog;
        public string  NmArqLog;
        public const string NM_LOG = "LogManutencaoCadastral";
        public const int LINHA_SATAMATICS = 38;

        public CLog()
        {
            CTrataXML xml = new CTrataXML("ManutencaoCadastral.xml");
            GravaLog = (Int16)(xml.LePropriedadeTipoInt("/ManutencaoCadastral/Debug/GravaLog"));
            NivelLog = (Int16)(xml.LePropriedadeTipoInt("/ManutencaoCadastral/Debug/NivelLog"));
            IndiceLog = (Int16)(xml.LePropriedadeTipoInt("/ManutencaoCadastral/Debug/IndiceLog"));
            TamMaxLog = xml.LePropriedadeTipoInt("/ManutencaoCadastral/Debug/TamMaxLog");
            QtMaxLog = (Int16)(xml.LePropriedadeTipoInt("/ManutencaoCadastral/Debug/QtMaxLog"));
            NmDirLog = xml.LePropriedadeTipoString("/ManutencaoCadastral/Debug/NmDirLog");

            // The index is padded to two digits, so index 4 gives LogManutencaoCadastral04.log
            // inside NmDirLog.
            NmArqLog = NmDirLog + "\\" + NM_LOG + IndiceLog.ToString("00") + ".log";

            //tamanho atual
            if (System.IO.File.Exists(NmArqLog))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(NmArqLog);
                // A file at or over the limit is rotated before anything is written; with QtMaxLog
                // 5, index 5 wraps to 1 and index 3 moves to 4.
                if (fi.Length >= TamMaxLog)
                {
                    if (IndiceLog >= QtMaxLog)
                    {
                        IndiceLog = 1;
                    }
                    else
                    {
                        IndiceLog++;
                    }
                    // Saving the new index lets the next run continue in this file rather than the
                    // full one.
                    xml.GravaPropriedade("/ManutencaoCadastral/Debug/IndiceLog", IndiceLog);
                    TamLog = 0;
                    NmArqLog = NmDirLog + "\\" + NM_LOG + IndiceLog.ToString("00") + ".log";
                    // As in GravaLogNivel1, the existing file at the new index is deleted.
                    System.IO.File.Delete(NmArqLog);
                }
                else
                {
                    // When an existing file is reused, the in-memory count starts at its current
                    // length.
                    TamLog = fi.Length;
                }
            }
            return;
        }
        public void GravaLogNivel1(Int16 Nivel, string Texto)
        {
            if (Nivel > NivelLog)
                return;

            // Any exception from rotating or appending is caught and discarded, so the caller
            // never sees a logging error.
            try
            {
                // Rotation is checked before writing, so a file can pass TamMaxLog by at most one
                // line.
                if (TamLog >= TamMaxLog)
                {
                    if (IndiceLog >= QtMaxLog)
                    {
                        IndiceLog = 1;
                    }
                    else
                    {
                        IndiceLog++;
                    }
                    CTrataXML xml = new CTrataXML("ManutencaoCadastral.xml");
                    xml.GravaPropriedade("/ManutencaoCadastral/Debug/IndiceLog", IndiceLog);
                    TamLog = 0;

                    NmArqLog = NmDirLog + "\\" + NM_LOG + IndiceLog.ToString("00") + ".log";
                    if (System.IO.File.Exists(NmArqLog))
                    {
                        //apaga o arquivo
                        System.IO.FileInfo fi = new System.IO.FileInfo(NmArqLog);
                        fi.Delete();
                    }
                }
                string linha = "[" + DateTime.Now.ToString() + "] " + Texto + "\r\n";
                System.IO.File.AppendAllText(NmArqLog, linha);
                // The tracked size counts the bytes of the whole line, timestamp included.
                TamLog = TamLog + System.Text.Encoding.UTF8.GetByteCount(linha);
            }
            catch (Exception)
            {
            }
        }

        public void MostraMsgTela(string Mensagem)
        {
            if (frmPrinc != null)
            {
                // The list entry gets its own timestamp, and GravaLogNivel1 adds another to the
                // file line.
                frmPrinc.IncluiMsgLista("[" + DateTime.Now.ToString() + "] " + Mensagem);
            }
            // Screen messages are logged at level 1, so they reach the file whenever NivelLog is
            // at least 1.
            GravaLogNivel1(1, Mensagem);

        }
        public int MAKEWPARAM(int loWord, int hiWord)
        {
            // Packs two values as low and high 16-bit halves; low 3 and high 2 give 3 + 2*65536 =
            // 131075.
            return loWord + (hiWord * 65536);
        }
        public void MostraEvento(int idVeiculo, int CodigoTX, int CodigoRX)
        {
        }
        public void LimpaEvento()
        {
        }


    }
}
