using System;
using System.Windows.Forms;

/*
 * Janela principal: a lista de mensagens que CLog.MostraMsgTela preenche.
 * O mesmo arquivo é compilado nos dois programas.
 */

/// <summary>
/// Main window of both programs: a list of messages.
/// </summary>
class Form1 : Form
{
    public ListBox lstMensagens = new ListBox();

    public Form1()
    {
        Text = Application.ProductName;
        Width = 800;
        Height = 400;
        lstMensagens.Dock = DockStyle.Fill;
        Controls.Add(lstMensagens);
    }

    //Inclui uma linha na lista; as threads de trabalho passam a chamada para a thread da janela.
    //Depois que a janela fecha as mensagens são descartadas.
    public void IncluiMsgLista(string Mensagem)
    {
        if (IsDisposed)
            return;
        if (InvokeRequired)
            BeginInvoke(new Action<string>(IncluiMsgLista), Mensagem);
        else
            lstMensagens.Items.Add(Mensagem);
    }
}
