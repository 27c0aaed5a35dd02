/*
 * Starts ManutencaoCadastral. It reads the database settings from ManutencaoCadastral.xml, binds a
 * log to the main window and connects to the database. It then runs the window until it closes, so
 * the window appears only after Conecta returns.
 */
using System;
using System.Windows.Forms;

namespace ManutencaoCadastral
{
    static class Program
    {
        //Inicialização do ManutencaoCadastral.exe
        [STAThread]
        static void Main()
        {
            CTrataXML xml = new CTrataXML("ManutencaoCadastral.xml");
            Form1 frmPrinc = new Form1();

            CLog Log = new CLog();
            Log.frmPrinc = frmPrinc;
            Log.MostraMsgTela("ManutencaoCadastral iniciado");

            CSQL sql = new CSQL();
            sql.Log = Log;
            // Kept in a variable because the same server text goes to Conecta and into the startup
            // message.
            string szIPServidor = xml.LePropriedadeTipoString("/ManutencaoCadastral/Banco/Servidor");
            sql.Conecta(xml.LePropriedadeTipoString("/ManutencaoCadastral/Banco/NmBanco"),
                xml.LePropriedadeTipoString("/ManutencaoCadastral/Banco/Usuario"),
                xml.LePropriedadeTipoString("/ManutencaoCadastral/Banco/Senha"),
                szIPServidor);
            Log.MostraMsgTela("Banco conectado: " + szIPServidor);

            Application.Run(frmPrinc);
        }
    }
}
