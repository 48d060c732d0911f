/*
 * Translates interface text. T returns the English phrase stored in En under the Portuguese phrase
 * when Ingles is set, and the Portuguese phrase otherwise; F passes that result to string.Format.
 */
using System.Collections.Generic;

// Tradução da interface para inglês. A interface foi escrita em português.
// O método L.F() traduz o molde inteiro e só depois formata.
//
// A chave é sempre a frase em português: quem vai alterar um texto só precisa
// acrescentar a versão inglesa aqui.
public static class L
{
    public static bool Ingles;
    public static readonly Dictionary<string, string> En = new Dictionary<string, string>
    {
        { "Arquivo grande demais para ser um abap_spec.xml.",
          "File too large to be an abap_spec.xml." },
        { "O arquivo está em UTF-16 ou formato binário não suportado.",
          "The file is in UTF-16 or an unsupported binary format." },
        { "O arquivo de cores não é um XML válido: {0}", "The colour file is not valid XML: {0}" },
        { "Este não é o arquivo de cores do editor ABAP.",
          "This is not the colour file of the ABAP editor." },
        { "Não encontrei o SAP GUI neste computador, nem o abap_spec.xml em {0}. Se ele fica em outro lugar, use \"Ajuda\" e \"Escolher a pasta do editor manualmente...\".",
          "SAP GUI was not found on this computer, nor abap_spec.xml in {0}. If it is somewhere else, use \"Help\" and \"Choose the editor folder manually...\"." },
        { "O SAP GUI está instalado, mas não há abap_spec.xml em {0}. Abra o editor ABAP (SE38) uma vez e reabra este programa, ou escolha a pasta manualmente em \"Ajuda\".",
          "SAP GUI is installed, but there is no abap_spec.xml in {0}. Open the ABAP editor (SE38) once and reopen this program, or choose the folder manually under \"Help\"." },
        { "Pasta do editor ABAP não encontrada: {0}", "ABAP editor folder not found: {0}" },
        { "A pasta selecionada tem arquivos demais para ser a pasta do editor ABAP. Confira se escolheu a pasta correta.",
          "The selected folder has too many files to be the ABAP editor folder. Check that you chose the right folder." },
        { "O backup não confere: {0}", "The backup does not match: {0}" },
        { "Feche o SAP GUI por completo antes, inclusive o SAP Logon no ícone perto do relógio (em execução: {0}). Nada foi alterado.",
          "Close SAP GUI completely first, including SAP Logon in the icon near the clock (running: {0}). Nothing was changed." },
        { "O arquivo gravado não confere: {0}", "The written file does not match: {0}" },
        { "Não achei {0} na pasta do editor.", "{0} was not found in the editor folder." },
        { "Este backup não tem abap_spec.xml válido.", "This backup has no valid abap_spec.xml." },
        { "1. Abra o SAP GUI (SAP Logon).", "1. Open SAP GUI (SAP Logon)." },
        { "\n\n2. Estou aguardando: assim que ele abrir, eu reconheço sozinho.\n\n3. Depois é só clicar em OK ou fechar o SAP GUI.",
          "\n\n2. Waiting: as soon as it opens, I will recognise it by myself.\n\n3. Then just click OK or close SAP GUI." },
        { "\n\nAtenção: o SAP parece aberto por outro usuário do Windows. As cores são guardadas por usuário: rode este programa com o mesmo usuário do SAP.",
          "\n\nWarning: SAP seems to be open by another Windows user. Colours are kept per user: run this program as the same user as SAP." },
        { "\n\nNota: não foi possível confirmar o usuário do processo SAP (comum quando ele roda como administrador). Garanta que seja o mesmo usuário do Windows.",
          "\n\nNote: the user of the SAP process could not be confirmed (common when it runs as administrator). Make sure it is the same Windows user." },
        { "2. SAP GUI reconhecido", "2. SAP GUI recognised" },
        { " em:\n", " at:\n" },
        { "3. Clique em OK para carregar agora, ou feche o SAP GUI que eu carrego sozinho. Para aplicar as cores, feche o SAP GUI por completo, inclusive o SAP Logon no ícone perto do relógio.\n\nSe você nunca mudou as cores, antes de fechar abra o editor ABAP (SE38) uma vez.",
          "3. Click OK to load now, or close SAP GUI and I will load by myself. To apply the colours, close SAP GUI completely, including SAP Logon in the icon near the clock.\n\nIf you never changed the colours, open the ABAP editor (SE38) once before closing." },
        { "Aplicar o tema", "Apply the theme" },
        { "Restaurar o backup", "Restore the backup" },
        { "Backups", "Backups" },
        { "Ajuda", "Help" },
        { "Escolher a pasta do editor manualmente...", "Choose the editor folder manually..." },
        { "Encontrar o SAP GUI aberto...", "Find the open SAP GUI..." },
        { "Encontrar o SAP GUI aberto", "Find the open SAP GUI" },
        { "Pasta do editor: {0}", "Editor folder: {0}" },
        { "Meu SAP", "My SAP" },
        { "Contraste do texto sobre o fundo: {0:0.0}:1",
          "Contrast of text on background: {0:0.0}:1" },
        { "Tema aplicado. Backup da pasta em: {0}", "Theme applied. Folder backup in: {0}" },
        { "O arquivo não tem lugar para: {0}", "The file has no place for: {0}" },
        { "Restaurar os arquivos de cores do backup {0}?",
          "Restore the colour files of backup {0}?" },
        { "Arquivos de cores restaurados: {0}", "Colour files restored: {0}" },
        { "Fundo", "Background" },
        { "Texto normal", "Normal text" },
        { "Fundo em exibição", "Display background" },
        { "Linha atual", "Current line" },
        { "Texto selecionado", "Selected text" },
        { "Fundo da seleção", "Selection background" },
        { "Número da linha", "Line number" },
        { "Margem de seleção", "Selection margin" },
        { "Comentários", "Comments" },
        { "Palavras-chave", "Keywords" },
        { "Textos (strings)", "Texts (strings)" },
        { "Números", "Numbers" },
        { "Operadores", "Operators" },
        { "Símbolos", "Symbols" },
        { "Região do usuário", "User region" },
    };

    public static string T(string pt)
    {
        string r;
        // A phrase with no entry in En stays in Portuguese even in English mode, so a missing key
        // shows the original text rather than failing.
        return Ingles && En.TryGetValue(pt, out r) ? r : pt;
    }

    // Traduz o molde todo antes de formatar: as chaves de formatação do molde
    // inglês têm de bater com as do português.
    public static string F(string pt, params object[] args)
    {
        return string.Format(T(pt), args);
    }
}
