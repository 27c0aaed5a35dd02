/*
 * Starts RepliCliWS. It reads RepliCliWS.xml, connects to the database and exits at once when
 * TemOutraInstanciaNoAr reports another copy with the same CodigoPrograma. Otherwise it records
 * the load time and starts one background thread for the heartbeat and one for the command queue.
 * It then runs the window; closing it sets both Finaliza flags.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RepliCliWS
{
    static class Program
    {
        //Inicialização do RepliCliWS.exe
        [STAThread]
        static void Main()
        {
            CTrataXML cLeXml = new CTrataXML(".\\RepliCliWS.xml");
            Form1 frmPrinc = new Form1();

            CLog Log = new CLog();
            Log.frmPrinc = frmPrinc;

            CSQL sql = new CSQL();
            sql.Log = Log;
            sql.Conecta(cLeXml.LePropriedadeTipoString("/RepliCliWS/Banco/NmBanco"),
                cLeXml.LePropriedadeTipoString("/RepliCliWS/Banco/Usuario"),
                cLeXml.LePropriedadeTipoString("/RepliCliWS/Banco/Senha"),
                cLeXml.LePropriedadeTipoString("/RepliCliWS/Banco/Servidor"));

            CDiagnostico diag = new CDiagnostico();
            diag.sql_princMR = sql;
            // A missing or empty node gives 0 here; a non-numeric one throws from int.Parse and
            // stops startup.
            diag.CodigoPrograma = cLeXml.LePropriedadeTipoInt("/RepliCliWS/Diagnostico/CodigoPrograma");
            // The unchecked cast to ushort keeps only the low 16 bits, so a value above 65535 does
            // not carry over as written.
            diag.TempoAtualizacao = (ushort)cLeXml.LePropriedadeTipoInt("/RepliCliWS/Diagnostico/TempoAtualizacao");
            diag.Versao = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The check comes before SetaDataHoraCarga and before any thread starts, so a refused
            // copy exits without recording a load time or beating.
            if (diag.TemOutraInstanciaNoAr())
            {
                Log.GravaLogNivel1(1, "Outra instancia do RepliCliWS no ar (CodigoPrograma=" + diag.CodigoPrograma + "), finalizando");
                return;
            }
            diag.SetaDataHoraCarga();
            Log.MostraMsgTela("RepliCliWS versao " + diag.Versao + " iniciado");

            CTrataFilaComandos fila = new CTrataFilaComandos();
            fila.Log = Log;

            new Thread(diag.SetaDataHoraUltimaAtualizacao) { IsBackground = true }.Start();
            new Thread(fila.LoopingMensagens) { IsBackground = true }.Start();

            //Ao fechar a janela as threads terminam junto com o processo, sem esperar o Sleep delas
            frmPrinc.FormClosed += delegate { diag.Finaliza = true; fila.Finaliza = true; };
            Application.Run(frmPrinc);
        }
    }
}
