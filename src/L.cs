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
    public static readonly Dictionary<string, string> En = new Dictionary<string, string>();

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
