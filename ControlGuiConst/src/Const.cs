/*
 * Holds fixed about text as a static array of lines, one element per line in display order, and
 * exposes it through a static getter with no setter.
 */
using System;

namespace ControlGuiConst
{
    public class Const
    {         
        //In dieser Klasse wird der About-Text gespeichert.


        static string[] m_AboutText = {

"Sie benutzen eine Vorab-Version.",
"Jegliche Haftung für Fehlfunktionen wird hiermit ausgeschlossen.",
"",
"",
"Falls Sie Spass und Freude an diesem Programm haben, können Sie sich mit einer kleinen Spende erkenntlich zeigen.",
"",
"Dafür bereits ein großes \"Danke\" vorab!",
"",
"Spendenkonto bei der Sparkasse Mittelthüringen (D):",
"Kontoinhaber: Erika Musterfrau",
"Deutschland:",
"BLZ: 12345678 KtoNr.: 0000000000",
"International:",
"IBAN: DE00 1234 5678 0000 0000 00",
"BIC-/SWIFT-Code: HELADEF1WEM",
"",
"Copyright 2007 Erika Musterfrau"};


    public static string[] AboutText
        {
             get
            {   
                    // Returns the stored array itself, not a copy, so all callers share one
                    // instance and an element overwritten by one caller is what later callers
                    // read.
                    return m_AboutText;    
            }
        }
    }
}
