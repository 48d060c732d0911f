/*
 * The waiting dialog of "Ajuda": follows SAP GUI with Localizacao about once a second, shows its
 * instructions, remembers the installation folder once found and closes when SAP GUI is closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class Espera : Form
{
    readonly Localizacao localizacao = new Localizacao();
    readonly Timer relogio = new Timer { Interval = 1000 };

    public Espera(Instalador instalador)
    {
        Text = L.T("Encontrar o SAP GUI aberto");
        Size = new Size(520, 340);
        var instrucao = new Label { Dock = DockStyle.Fill, Padding = new Padding(8), Text = localizacao.Instrucao() };
        var ok = new Button { Dock = DockStyle.Bottom, Height = 32, Text = "OK", DialogResult = DialogResult.OK };
        Controls.AddRange(new Control[] { instrucao, ok });
        AcceptButton = ok;
        relogio.Tick += delegate
        {
            bool fechado = Olhar(localizacao, instalador, Program.ArquivoInstalacao);
            instrucao.Text = localizacao.Instrucao();
            if (fechado) Close();
        };
        FormClosed += delegate { relogio.Dispose(); };
        relogio.Start();
    }

    // Um passo do relógio: guarda a instalação achada e diz se o SAP já foi fechado.
    public static bool Olhar(Localizacao localizacao, Instalador instalador, string arquivoInstalacao)
    {
        bool tinhaPasta = localizacao.Pasta != null;
        localizacao.Olhar(instalador);
        if (!tinhaPasta && localizacao.Pasta != null) Instalador.LembrarInstalacao(arquivoInstalacao, localizacao.Pasta);
        return localizacao.Fechado;
    }
}
