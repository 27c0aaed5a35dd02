using System.IO;
using System.Xml;

/*
 * Lê e grava as propriedades do arquivo XML de configuração (RepliCliWS.xml, ManutencaoCadastral.xml).
 * O mesmo arquivo é compilado nos dois programas.
 */

/// <summary>
/// Reads and writes the nodes of one XML settings file, named relative to the current folder.
/// </summary>
class CTrataXML
{
    private string NmArquivo;
    private XmlDocument doc = new XmlDocument();

    public CTrataXML(string NmArquivo)
    {
        this.NmArquivo = NmArquivo;
        using (StreamReader sr = new StreamReader(NmArquivo))
            doc.Load(sr);
    }

    //Devolve o texto do nó; nó ausente devolve ""
    public string LePropriedadeTipoString(string Caminho)
    {
        XmlNode no = doc.SelectSingleNode(Caminho);
        return no == null ? "" : no.InnerText;
    }

    //Devolve o valor inteiro do nó; nó ausente ou vazio devolve 0
    public int LePropriedadeTipoInt(string Caminho)
    {
        string valor = LePropriedadeTipoString(Caminho);
        return valor == "" ? 0 : int.Parse(valor);
    }

    //Grava o valor no nó e salva o arquivo
    public void GravaPropriedade(string Caminho, int Valor)
    {
        doc.SelectSingleNode(Caminho).InnerText = Valor.ToString();
        using (StreamWriter sw = new StreamWriter(NmArquivo))
            doc.Save(sw);
    }
}
