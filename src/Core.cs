/*
 * Reads, checks and rewrites the SAP GUI ABAP editor's color XML, and manages the editor folder
 * around each write. ArquivoCores edits only the first COLORSYNTAX block as text, converting the
 * file's decimal BGR integers to and from #rrggbb at each Catalogo index. Instalador wraps those
 * edits in a fixed order: SAP must be closed, the XML is validated before and after editing, the
 * whole folder is backed up, SAP is checked again, and the file is swapped in through a temporary
 * file and read back. Processo reads a process's executable path and owner through Win32, and
 * Localizacao keeps sticky flags from repeated process checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

public class Tema
{
    public string Id;
    public string Nome;
    public string[] Cores;               // cores do catalogo, em #rrggbb
    public bool Pronto;
    public bool EhMeuSap;
    public string Origem;

    public Tema(string nome, string[] cores, bool pronto) : this(null, nome, cores, pronto) { }

    public Tema(string id, string nome, string[] cores, bool pronto)
    {
        Id = id;
        Nome = nome;
        // The array is cloned, so later changes to the caller's array do not reach the theme.
        Cores = (string[])cores.Clone();
        Pronto = pronto;
    }

    public override string ToString() { return Nome; }
}

public static class ArquivoCores
{
    /// <summary>
    /// 5 MiB. It is used both as a byte count on disk and as a character count
    /// after decoding, which match because the decoding is one char per byte.
    /// </summary>
    public const int TamanhoMaximoBytes = 5 * 1024 * 1024;

    /// <summary>
    /// Code page 28591 is ISO-8859-1, which maps each byte 0-255 to the char of the same value and
    /// back, so decoding and re-encoding returns the exact original bytes whatever encoding the
    /// file declares.
    /// </summary>
    public static readonly Encoding Bytes = Encoding.GetEncoding(28591); // 1:1, uma letra por byte

    /// <summary>
    /// The lazy match runs from the first opening tag to the nearest closing tag, so only the first
    /// COLORSYNTAX block is found; \b keeps longer tag names from matching.
    /// </summary>
    static readonly Regex BlocoCores = new Regex("<COLORSYNTAX\\b[^>]*>[\\s\\S]*?</COLORSYNTAX>");

    /// <summary>
    /// Packs #rrggbb with red in the low byte: #102030 gives 0x10 + 0x20*256 + 0x30*65536 =
    /// 3153936. The input must be '#' followed by six hex digits, or Substring or Convert throws.
    /// </summary>
    static int Bgr(string hex)
    {
        int r = Convert.ToInt32(hex.Substring(1, 2), 16);
        int g = Convert.ToInt32(hex.Substring(3, 2), 16);
        int b = Convert.ToInt32(hex.Substring(5, 2), 16);
        return r + (g << 8) + (b << 16);
    }

    /// <summary>
    /// Inverse of Bgr: 3153936 gives back #102030, with lowercase hex digits. Only the low 24 bits
    /// are used.
    /// </summary>
    static string Hex(long n)
    {
        return string.Format("#{0:x2}{1:x2}{2:x2}", n & 0xff, (n >> 8) & 0xff, (n >> 16) & 0xff);
    }

    public static bool EhUtf16OuBinario(string xml)
    {
        if (string.IsNullOrEmpty(xml)) return false;
        // Under one-char-per-byte decoding, a UTF-16 byte-order mark shows up as U+00FF U+00FE or
        // U+00FE U+00FF, and UTF-16 or binary content contains zero bytes. Either case is
        // rejected; null or empty input returns false.
        if (xml.Length >= 2 && ((xml[0] == '\u00FF' && xml[1] == '\u00FE') || (xml[0] == '\u00FE' && xml[1] == '\u00FF')))
            return true;
        return xml.IndexOf('\0') >= 0;
    }

    // A tag que define a cor de verdade; ignora ocorrências dentro de um
    // comentário.
    static Match LocalizarTag(string bloco, string id)
    {
        // The alternation matches whole comments as well as the tag, so a TextType inside a
        // comment is consumed as part of the comment and skipped. The \1 backreference requires
        // the same quote character on both sides of the id.
        var tag = new Regex("<!--[\\s\\S]*?-->|<TextType\\b[^>]*?\\sid=([\"'])" + Regex.Escape(id) + "\\1[^>]*>");
        for (Match m = tag.Match(bloco); m.Success; m = m.NextMatch())
            if (!m.Value.StartsWith("<!--", StringComparison.Ordinal)) return m;
        // Match.Empty has Success false, which callers treat as the color being absent from the
        // block.
        return Match.Empty;
    }

    // Troca o valor do atributo, ou acrescenta se a tag não o tem ainda.
    static string Definir(string tag, string atributo, string valor)
    {
        // Accepts single or double quotes around a value that contains no quotes, and only the
        // first occurrence is replaced.
        var presente = new Regex("(\\s" + atributo + "=([\"']))[^\"']*(\\2)");
        if (presente.IsMatch(tag))
            return presente.Replace(tag, "${1}" + valor + "${3}", 1);
        // When the attribute is missing, it is inserted before the closing > or />, keeping the
        // slash: <TextType id="3"/> becomes <TextType id="3" clr="0"/>.
        return Regex.Replace(tag, "\\s*(/?)>$", " " + atributo + "=\"" + valor + "\"${1}>");
    }

    public static string Aplicar(string xml, string[] cores)
    {
        List<string> ausentes;
        return AplicarComAusentes(xml, cores, out ausentes);
    }
    /// <summary>
    /// cores must follow the Catalogo index order and have at least as many entries as
    /// Catalogo.Chaves. Text outside the first COLORSYNTAX block is returned unchanged, and
    /// ausentes lists the Rotulos of entries that could not be placed.
    /// </summary>
    public static string AplicarComAusentes(string xml, string[] cores, out List<string> ausentes)
    {
        ausentes = new List<string>();
        Match bloco = BlocoCores.Match(xml);
        if (!bloco.Success)
        {
            // Sem o bloco não dá pra mudar nada: todas ficariam de fora.
            ausentes.AddRange(Catalogo.Rotulos);
            return xml;
        }
        string novoBloco = bloco.Value;
        for (int i = 0; i < Catalogo.Chaves.Length; i++)
        {
            Match tag = LocalizarTag(novoBloco, Catalogo.Ids[i]);
            // Cor que não está lá: sai da lista, não vai para o arquivo.
            if (!tag.Success) { ausentes.Add(Catalogo.Rotulos[i]); continue; }
            string atributo = Catalogo.Atributos[i];
            // The color is stored as the decimal BGR integer, for example #102030 as "3153936".
            string novaTag = Definir(tag.Value, atributo, Bgr(cores[i]).ToString());
            // When a dbkclr or dclr attribute already sits beside the color being set, it is set
            // to 0. It is never added when absent.
            if (atributo == "bkclr" && Regex.IsMatch(novaTag, "\\sdbkclr="))
                novaTag = Definir(novaTag, "dbkclr", "0");
            if (atributo == "clr" && Regex.IsMatch(novaTag, "\\sdclr="))
                novaTag = Definir(novaTag, "dclr", "0");
            // The entry with id "30" also gets dstyle set to 0, and the attribute is added if it
            // is missing.
            if (Catalogo.Ids[i] == "30") novaTag = Definir(novaTag, "dstyle", "0");
            // The splice uses the index from the search just made on the current novoBloco. Each
            // replacement can change the block's length, so every later search must run on the
            // updated block.
            novoBloco = novoBloco.Substring(0, tag.Index) + novaTag + novoBloco.Substring(tag.Index + tag.Length);
        }
        // Only the block is replaced. With no COLORSYNTAX block at all, the earlier return gives
        // back the input unchanged.
        return xml.Substring(0, bloco.Index) + novoBloco + xml.Substring(bloco.Index + bloco.Length);
    }

    /// <summary>
    /// Always returns one #rrggbb per Catalogo entry. A tag that is missing, non-decimal or above
    /// 0xffffff leaves its slot null, and the fallbacks below fill it.
    /// </summary>
    public static string[] Ler(string xml)
    {
        var cores = new string[Catalogo.Chaves.Length];
        Match bloco = BlocoCores.Match(xml);
        if (bloco.Success)
        {
            string b = bloco.Value;
            for (int i = 0; i < cores.Length; i++)
            {
                Match tag = LocalizarTag(b, Catalogo.Ids[i]);
                if (!tag.Success) continue;
                // Only unsigned decimal digits inside quotes are accepted, so a hex or negative
                // value leaves the slot null.
                Match a = Regex.Match(tag.Value, "\\s" + Catalogo.Atributos[i] + "=[\"'](\\d+)[\"']");
                long bgr;
                if (a.Success && long.TryParse(a.Groups[1].Value, out bgr) && bgr >= 0 && bgr <= 0xffffff)
                    cores[i] = Hex(bgr);
            }
        }
        // O que faltar segue o fundo, o texto ou uma cor padrão.
        string fundo = cores[Catalogo.Indice("fundo")] ?? "#ffffff";
        string texto = cores[Catalogo.Indice("texto")] ?? "#000000";
        for (int i = 0; i < cores.Length; i++)
        {
            if (cores[i] != null) continue;
            string c = Catalogo.Chaves[i];
            if (c == "fundo" || c == "linhaAtual" || c == "fundoSomenteLeitura") cores[i] = fundo;
            else if (c == "selecaoTexto") cores[i] = "#ffffff";
            else if (c == "selecaoFundo") cores[i] = "#306897";
            else if (c == "margem") cores[i] = "#f2ecd9";
            else if (c == "simbolos") cores[i] = "#808080";
            else if (c == "regiao") cores[i] = "#7b7bc0";
            else cores[i] = texto;
        }
        return cores;
    }

    /// <summary>
    /// Checks the size on disk before anything is read, so an oversized file is rejected without
    /// being loaded.
    /// </summary>
    public static void ValidarTamanho(string caminho)
    {
        var info = new FileInfo(caminho);
        if (info.Length > TamanhoMaximoBytes) throw new Exception(L.T("Arquivo grande demais para ser um abap_spec.xml."));
    }

    public static void Validar(string xml)
    {
        // The same limit is applied again to the decoded string, which covers text that never came
        // from a checked file, such as the output of AplicarComAusentes.
        if (xml.Length > TamanhoMaximoBytes) throw new Exception(L.T("Arquivo grande demais para ser um abap_spec.xml."));
        if (EhUtf16OuBinario(xml)) throw new Exception(L.T("O arquivo está em UTF-16 ou formato binário não suportado."));
        var doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            // DTD processing is prohibited and no resolver is set, so a DOCTYPE makes the load
            // fail with an XmlException, which is reported as invalid XML.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit,
                MaxCharactersInDocument = TamanhoMaximoBytes, XmlResolver = null };
            // Re-encoding gives back the original bytes, so XmlReader detects the encoding from
            // the declaration just as it would when reading the file.
            using (var bytes = new MemoryStream(Bytes.GetBytes(xml)))
            using (XmlReader leitor = XmlReader.Create(bytes, settings))
                doc.Load(leitor);
        }
        catch (XmlException erro) { throw new Exception(L.F("O arquivo de cores não é um XML válido: {0}", erro.Message)); }
        XmlNode lingua = doc.SelectSingleNode("/XMLConfigSettings/FILEINFO/Language");
        // A file passes only if it has an XMLConfigSettings root with at least one
        // COLORSYNTAX/TextType and a FILEINFO/Language of ABAP. The language is compared after
        // trimming and uppercasing, so " abap " passes.
        if (doc.SelectSingleNode("/XMLConfigSettings/COLORSYNTAX/TextType") == null ||
            lingua == null || lingua.InnerText.Trim().ToUpperInvariant() != "ABAP")
            throw new Exception(L.T("Este não é o arquivo de cores do editor ABAP."));
    }

    // Contraste WCAG entre duas cores.
    public static double Contraste(string hexA, string hexB)
    {
        double a = Luminancia(hexA), b = Luminancia(hexB);
        // The argument order does not matter. The ratio runs from 1 for equal luminance to 21 for
        // black on white: (1 + 0.05) / (0 + 0.05).
        return (Math.Max(a, b) + 0.05) / (Math.Min(a, b) + 0.05);
    }

    static double Luminancia(string hex)
    {
        // A null string or one not seven characters long counts as black, luminance 0.
        if (hex == null || hex.Length != 7) return 0;
        double r = Canal(Convert.ToInt32(hex.Substring(1, 2), 16));
        double g = Canal(Convert.ToInt32(hex.Substring(3, 2), 16));
        double b = Canal(Convert.ToInt32(hex.Substring(5, 2), 16));
        return 0.2126 * r + 0.7152 * g + 0.0722 * b;
    }

    static double Canal(int c)
    {
        double v = c / 255.0;
        // Linearizes one sRGB channel: 0 gives 0, 255 gives 1.0, and values at or below 0.03928
        // take the linear branch.
        return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
    }
}

/// <summary>
/// Works on one editor folder fixed at construction. Every method that writes requires SAP to be
/// closed and backs up the folder before changing anything.
/// </summary>
public class Instalador
{
    public readonly string Pasta;
    public readonly string RaizBackup;   // irmã da pasta do editor
    /// <summary>
    /// Process names without ".exe", as GetProcessesByName expects. Every SAP-open and owner check
    /// walks this list.
    /// </summary>
    public string[] Processos = new string[] { "saplogon", "saplgpad", "sapgui", "nwbc" };
    /// <summary>
    /// Together with LimiteBackupArquivos, caps what FazerBackup will copy, so a mistakenly chosen
    /// large folder is refused.
    /// </summary>
    public const long LimiteBackupBytes = 50L * 1024 * 1024;
    public const int LimiteBackupArquivos = 500;

    public Instalador(string pasta)
    {
        string completa = Path.GetFullPath(pasta); // resolve .. sem tocar no disco
        // Trailing backslashes are trimmed except on a drive root such as "C:\", which must keep
        // its backslash to stay a root path.
        Pasta = completa.Length > 3 ? completa.TrimEnd('\\') : completa;
        string pai = Path.GetDirectoryName(Pasta);
        // Backups go beside the editor folder. When the folder has no parent (a drive root), they
        // go inside it, and FazerBackup skips that subfolder while copying.
        RaizBackup = Path.Combine(string.IsNullOrEmpty(pai) ? Pasta : pai, "Backup tema ABAP");
    }

    public static string PastaPadrao()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SAP\SAP GUI\ABAP Editor");
    }

    // Argumento do atalho > ultima pasta com abap_spec.xml de verdade > padrão.
    // Nunca lembra pasta sem o arquivo: senão o editor abre em "não encontrado"
    // para sempre, sem ter como mudar pela interface.
    public static string PastaInicial(string argumento, string arquivoConfig)
    {
        if (argumento != null) return argumento;
        try
        {
            if (arquivoConfig != null && File.Exists(arquivoConfig))
            {
                string lembrada = File.ReadAllText(arquivoConfig, Encoding.UTF8).Trim();
                // The remembered folder is used only while it still holds a matching color file.
                // An empty file, a read error or a folder without one falls through to the
                // default.
                if (lembrada != "" && new Instalador(lembrada).Arquivos().Length > 0) return lembrada;
            }
        }
        catch (Exception) { }
        return PastaPadrao();
    }

    public static void LembrarPasta(string arquivoConfig, string pasta)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(arquivoConfig));
        // Written without a byte-order mark. PastaInicial trims the text when it reads it back.
        File.WriteAllText(arquivoConfig, pasta, new UTF8Encoding(false));
    }

    public static void LembrarInstalacao(string arquivo, string pasta)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
        File.WriteAllText(arquivo, pasta, new UTF8Encoding(false));
    }

    public static bool InstalacaoLembrada(string arquivo)
    {
        // True only when the remembered text names a folder that contains an ab4_data subfolder. A
        // missing file or any read error gives false.
        try { return arquivo != null && File.Exists(arquivo) && Directory.Exists(Path.Combine(File.ReadAllText(arquivo, Encoding.UTF8).Trim(), "ab4_data")); }
        catch (Exception) { return false; }
    }

    // A pasta ab4_data da instalação é o sinal do SAP GUI instalado, quando o
    // editor ainda não foi aberto (e o arquivo não existe).
    public static bool SapInstalado()
    {
        // Both Program Files roots are checked, since SAP GUI may sit under either one.
        foreach (Environment.SpecialFolder raiz in new Environment.SpecialFolder[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
            if (Directory.Exists(Path.Combine(Environment.GetFolderPath(raiz), @"SAP\FrontEnd\SAPgui\ab4_data"))) return true;
        return false;
    }

    public static string SemArquivo(string pasta, bool instalado)
    {
        if (!instalado)
            return L.F("Não encontrei o SAP GUI neste computador, nem o abap_spec.xml em {0}. " +
                "Se ele fica em outro lugar, use \"Ajuda\" e \"Escolher a pasta do editor manualmente...\".", pasta);
        return L.F("O SAP GUI está instalado, mas não há abap_spec.xml em {0}. " +
            "Abra o editor ABAP (SE38) uma vez e reabra este programa, ou escolha a pasta manualmente em \"Ajuda\".", pasta);
    }

    /// <summary>
    /// Returns the running names from Processos joined by ", ", or "" when none is running. Callers
    /// treat "" as SAP being closed.
    /// </summary>
    public string SapAberto()
    {
        var achados = new List<string>();
        foreach (string nome in Processos)
        {
            Process[] procs = Process.GetProcessesByName(nome);
            // Every Process object returned is disposed, even though only the count is used.
            try { if (procs.Length > 0) achados.Add(nome); }
            finally { foreach (Process p in procs) p.Dispose(); }
        }
        return string.Join(", ", achados.ToArray());
    }

    // A pasta do executável do primeiro processo do SAP que deu para abrir.
    public string PastaDoSapAberto()
    {
        foreach (string nome in Processos)
        {
            Process[] procs = Process.GetProcessesByName(nome);
            try
            {
                foreach (Process p in procs)
                {
                    string caminho = Processo.Caminho(p.Id);
                    // A process whose path cannot be read is skipped, and the next one is tried.
                    // The method returns null only when no listed process yields a path.
                    if (caminho != null) return Path.GetDirectoryName(caminho);
                }
            }
            finally { foreach (Process p in procs) p.Dispose(); }
        }
        return null;
    }

    /// <summary>
    /// True both when another user is proven and when the owner could not be read.
    /// </summary>
    public bool SapDeOutroUsuario()
    {
        return EstadoUsuarioSap() != 0;
    }
    // 0 = ninguém; 1 = outro usuário; 2 = alguém, mas não foi possível ler de quem.
    public int EstadoUsuarioSap()
    {
        int estado = 0;
        foreach (string nome in Processos)
        {
            Process[] procs = Process.GetProcessesByName(nome);
            try
            {
                foreach (Process p in procs)
                {
                    bool? meu = Processo.MesmoUsuario(p.Id);
                    // Returns 1 as soon as any process is proven foreign, even after an unreadable
                    // one. 2 survives only when no process was proven foreign.
                    if (meu == false) return 1; // comprovadamente outro usuário
                    if (meu == null) estado = 2;
                }
            }
            finally { foreach (Process p in procs) p.Dispose(); }
        }
        return estado;
    }

    /// <summary>
    /// Returns bare file names, not paths. The regex narrows the wildcard to abap_spec.xml or
    /// abap_spec_ followed by word characters, so abap_spec_1.xml is kept and abap_spec-copy.xml is
    /// not.
    /// </summary>
    public string[] Arquivos()
    {
        if (!Directory.Exists(Pasta)) return new string[0];
        return Directory.GetFiles(Pasta, "abap_spec*.xml").Select(f => Path.GetFileName(f))
            .Where(n => NomeArquivoCores.IsMatch(n)).ToArray();
    }
    static readonly Regex NomeArquivoCores = new Regex(@"^abap_spec(_\w+)?\.xml$", RegexOptions.IgnoreCase);

    /// <summary>
    /// SHA-256 of the file content in Base64, used only to compare an original with its copy.
    /// </summary>
    static string Hash(string arquivo)
    {
        using (var sha = SHA256.Create())
        using (FileStream f = File.OpenRead(arquivo))
            return Convert.ToBase64String(sha.ComputeHash(f));
    }

    // Copia a pasta inteira do editor antes de qualquer gravação.
    public string FazerBackup(string motivo)
    {
        if (!Directory.Exists(Pasta)) throw new Exception(L.F("Pasta do editor ABAP não encontrada: {0}", Pasta));
        // The trailing separator makes the prefix test match files inside the backup root only,
        // not a sibling folder whose name starts the same way.
        string raiz = RaizBackup.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var arquivos = new List<string>();
        long bytes = 0;
        // All files are listed and counted before anything is copied, so going past 500 files or
        // 50 MiB aborts before any backup folder is created.
        foreach (string origem in Directory.GetFiles(Pasta, "*", SearchOption.AllDirectories))
        {
            if (origem.StartsWith(raiz, StringComparison.OrdinalIgnoreCase)) continue;
            arquivos.Add(origem);
            bytes += new FileInfo(origem).Length;
            if (arquivos.Count > LimiteBackupArquivos || bytes > LimiteBackupBytes)
                throw new Exception(L.T("A pasta selecionada tem arquivos demais para ser a pasta do editor ABAP. Confira se escolheu a pasta correta."));
        }
        // The name is a sortable timestamp plus motivo. If that folder exists, _2, _3 and so on
        // are appended until a free name is found.
        string primeiro = Path.Combine(RaizBackup, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + motivo);
        string destino = primeiro;
        for (int i = 2; Directory.Exists(destino); i++)
            destino = primeiro + "_" + i;
        Directory.CreateDirectory(destino);
        string prefixo = Pasta.TrimEnd(Path.DirectorySeparatorChar);
        foreach (string origem in arquivos)
        {
            // The path relative to the editor folder keeps subfolders in the copy. It relies on
            // every listed file starting with Pasta.
            string relativo = origem.Substring(prefixo.Length).TrimStart(Path.DirectorySeparatorChar);
            string copia = Path.Combine(destino, relativo);
            Directory.CreateDirectory(Path.GetDirectoryName(copia));
            File.Copy(origem, copia); // sem overwrite: só chegamos a pastas novas
            // Each copy is hashed and compared with its source before the next file is copied, and
            // the first mismatch throws.
            if (Hash(origem) != Hash(copia))
                throw new Exception(L.F("O backup não confere: {0}", origem));
        }
        return destino;
    }

    public static string FecheOSap(string abertos)
    {
        return L.F("Feche o SAP GUI por completo antes, inclusive o SAP Logon no ícone perto do relógio (em execução: {0}). Nada foi alterado.", abertos);
    }

    void ExigirSapFechado()
    {
        string abertos = SapAberto();
        if (abertos != "") throw new Exception(FecheOSap(abertos));
    }

    /// <summary>
    /// Writes to alvo plus ".novo", flushes it to disk, then swaps it over the target. A leftover
    /// temp file or a read-only target has its attributes cleared first, so the overwrite and the
    /// swap are allowed.
    /// </summary>
    static void Gravar(byte[] conteudo, string alvo)
    {
        string tmp = alvo + ".novo";
        try
        {
            if (File.Exists(tmp)) File.SetAttributes(tmp, FileAttributes.Normal);
            using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(conteudo, 0, conteudo.Length);
                // Flush(true) pushes the data through the operating system's buffers to disk
                // before the swap.
                fs.Flush(true);
            }
            // Replace troca na mesma pasta e mantém a data de criação do arquivo.
            Exception falha = null;
            // Up to three attempts 120 ms apart, retrying only on IOException, such as a briefly
            // locked target. Any other exception propagates at once.
            for (int e = 0; e < 3; e++)
            {
                try
                {
                    if (File.Exists(alvo)) { File.SetAttributes(alvo, FileAttributes.Normal); File.Replace(tmp, alvo, null); }
                    else File.Move(tmp, alvo);
                    falha = null;
                    break;
                }
                catch (IOException erro) { falha = erro; Thread.Sleep(120); }
            }
            if (falha != null) throw falha;
            // The target is read back and compared byte by byte with what was meant to be written.
            if (!File.ReadAllBytes(alvo).SequenceEqual(conteudo))
                throw new Exception(L.F("O arquivo gravado não confere: {0}", alvo));
        }
        finally
        {
            // The temp file is removed whether the write worked or not, and a failed delete is
            // ignored.
            try { if (File.Exists(tmp)) File.Delete(tmp); } catch (Exception) { }
        }
    }

    public string Aplicar(string nomeArquivo, string[] cores)
    {
        List<string> ausentes;
        return AplicarComAusentes(nomeArquivo, cores, out ausentes);
    }
    /// <summary>
    /// The order matters: SAP closed, name checked, size and XML validated, colors applied, result
    /// revalidated, folder backed up, SAP checked again, then the write. Returns the backup folder
    /// path.
    /// </summary>
    public string AplicarComAusentes(string nomeArquivo, string[] cores, out List<string> ausentes)
    {
        ExigirSapFechado();
        // nomeArquivo must equal one of the bare names from Arquivos(), so it always resolves to a
        // file directly inside Pasta.
        if (!Arquivos().Contains(nomeArquivo)) throw new Exception(L.F("Não achei {0} na pasta do editor.", nomeArquivo));
        string alvo = Path.Combine(Pasta, nomeArquivo);
        ArquivoCores.ValidarTamanho(alvo);
        // Decoded one char per byte, so every part outside the edited tags is written back byte
        // for byte.
        string xml = ArquivoCores.Bytes.GetString(File.ReadAllBytes(alvo));
        ArquivoCores.Validar(xml);
        string modificado = ArquivoCores.AplicarComAusentes(xml, cores, out ausentes);
        ArquivoCores.Validar(modificado); // nunca grava algo que o SAP não aceitaria
        // The backup comes after all validation, so a rejected file leaves no backup folder
        // behind.
        string backup = FazerBackup("antes-de-aplicar");
        ExigirSapFechado(); // o SAP pode ter sido aberto durante a cópia
        Gravar(ArquivoCores.Bytes.GetBytes(modificado), alvo);
        return backup;
    }

    /// <summary>
    /// Full paths sorted by name, descending. With the timestamp naming from FazerBackup, the
    /// newest backup comes first.
    /// </summary>
    public string[] ListarBackups()
    {
        if (!Directory.Exists(RaizBackup)) return new string[0];
        return Directory.GetDirectories(RaizBackup).OrderByDescending(d => d).ToArray();
    }

    /// <summary>
    /// Returns the number of color files written back.
    /// </summary>
    public int Restaurar(string backup)
    {
        ExigirSapFechado();
        // Only the top level of the backup folder is searched, with the same name filter as
        // Arquivos.
        string[] arquivos = Directory.GetFiles(backup, "abap_spec*.xml")
            .Where(f => NomeArquivoCores.IsMatch(Path.GetFileName(f))).ToArray();
        if (arquivos.Length == 0) throw new Exception(L.T("Este backup não tem abap_spec.xml válido."));
        // Valida tudo antes de alterar a pasta ativa
        var validos = new List<KeyValuePair<string, byte[]>>();
        foreach (string origem in arquivos)
        {
            ArquivoCores.ValidarTamanho(origem);
            byte[] bytes = File.ReadAllBytes(origem);
            ArquivoCores.Validar(ArquivoCores.Bytes.GetString(bytes));
            validos.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(origem), bytes));
        }
        // The current state is backed up too, so a restore can itself be undone from
        // ListarBackups.
        FazerBackup("antes-de-restaurar");
        ExigirSapFechado(); // o SAP pode ter sido aberto durante o backup
        foreach (KeyValuePair<string, byte[]> arquivo in validos)
            Gravar(arquivo.Value, Path.Combine(Pasta, arquivo.Key)); // arquivos que não existem no backup ficam
        return validos.Count;
    }
}

public static class Processo
{
    /// <summary>
    /// These are the Win32 values PROCESS_QUERY_LIMITED_INFORMATION and TOKEN_QUERY, the query-only
    /// rights needed to read the image name and the owner token.
    /// </summary>
    const int ConsultaLimitada = 0x1000;
    const int ConsultaToken = 0x0008;

    // Caminho completo de um processo (quando consegue abrir)
    [DllImport("kernel32.dll")] static extern IntPtr OpenProcess(int acesso, bool herdar, int id);
    [DllImport("kernel32.dll")] static extern bool CloseHandle(IntPtr h);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    static extern bool QueryFullProcessImageName(IntPtr h, int flags, StringBuilder nome, ref int tamanho);

    [DllImport("advapi32.dll")]
    static extern bool OpenProcessToken(IntPtr h, int acesso, out IntPtr token);

    // Caminho do executável; null quando o processo não pode ser aberto.
    public static string Caminho(int id)
    {
        IntPtr h = OpenProcess(ConsultaLimitada, false, id);
        if (h == IntPtr.Zero) return null;
        try
        {
            // tamanho goes in as the buffer capacity, 1024 chars, and the call replaces it with
            // the path length. A failed call, such as a longer path, returns null.
            var nome = new StringBuilder(1024);
            int tamanho = nome.Capacity;
            return QueryFullProcessImageName(h, 0, nome, ref tamanho) ? nome.ToString() : null;
        }
        finally { CloseHandle(h); }
    }

    // SID do dono do processo x SID de quem roda agora. Null = não deu para saber.
    public static bool? MesmoUsuario(int id)
    {
        // Any step that fails returns null ("unknown"), not false. Only a successful SID
        // comparison yields true or false.
        IntPtr processo = OpenProcess(ConsultaLimitada, false, id);
        if (processo == IntPtr.Zero) return null;
        try
        {
            IntPtr token;
            if (!OpenProcessToken(processo, ConsultaToken, out token)) return null;
            try
            {
                // Compares the process token's user SID with the current user's SID. Any exception
                // while building either identity becomes null through the outer catch.
                using (var dele = new WindowsIdentity(token))
                using (var meu = WindowsIdentity.GetCurrent())
                    return dele.User == meu.User;
            }
            finally { CloseHandle(token); }
        }
        catch (Exception) { return null; }
        finally { CloseHandle(processo); }
    }
}

// Acompanha o SAP depois que o programa já está aberto: só olha os processos.
public class Localizacao
{
    /// <summary>
    /// Visto and Fechado only ever go from false to true. Fechado means SAP was seen running and
    /// later gone.
    /// </summary>
    public bool Visto;
    public bool Fechado;
    public string Pasta; // pasta do executável do SAP aberto
    public bool UsuarioDiferente;
    public bool SemPermissaoUsuario;

    /// <summary>
    /// Each call checks the processes once, and it is meant to be repeated. Pasta is looked up only
    /// until a value is found.
    /// </summary>
    public void Olhar(Instalador i)
    {
        if (i.SapAberto() != "")
        {
            Visto = true;
            if (Pasta == null) Pasta = i.PastaDoSapAberto();
            int estado = i.EstadoUsuarioSap();
            // The user flags are sticky, so one reading of another owner or an unreadable owner
            // stays set on later calls.
            if (estado == 1) UsuarioDiferente = true;
            else if (estado == 2) SemPermissaoUsuario = true;
        }
        else if (Visto) Fechado = true;
    }

    /// <summary>
    /// Builds the step-by-step text from the flags. UsuarioDiferente takes precedence over
    /// SemPermissaoUsuario, and Fechado plays no part in the text.
    /// </summary>
    public string Instrucao()
    {
        string sub = L.T("1. Abra o SAP GUI (SAP Logon).");
        if (!Visto)
            return "► " + sub + L.T("\n\n2. Estou aguardando: assim que ele abrir, eu reconheço sozinho.\n\n3. Depois é só clicar em OK ou fechar o SAP GUI.");
        string nota = "";
        if (UsuarioDiferente) nota = L.T("\n\nAtenção: o SAP parece aberto por outro usuário do Windows. As cores são guardadas por usuário: rode este programa com o mesmo usuário do SAP.");
        else if (SemPermissaoUsuario) nota = L.T("\n\nNota: não foi possível confirmar o usuário do processo SAP (comum quando ele roda como administrador). Garanta que seja o mesmo usuário do Windows.");
        return "✓ " + sub + "\n\n✓ " + L.T("2. SAP GUI reconhecido") + (Pasta == null ? "." : L.T(" em:\n") + Pasta)
            + nota + "\n\n► " + L.T("3. Clique em OK para carregar agora, ou feche o SAP GUI que eu carrego sozinho. Para aplicar as cores, feche o SAP GUI por completo, inclusive o SAP Logon no ícone perto do relógio.\n\nSe você nunca mudou as cores, antes de fechar abra o editor ABAP (SE38) uma vez.");
    }
}
