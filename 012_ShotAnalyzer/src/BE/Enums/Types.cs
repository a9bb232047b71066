namespace ShotAnalyzer.BE.Enums
{
    /// <summary>
    /// Legt die verfügbaren Scheiben Typen fest
    /// </summary>
    public enum Target
    {
        /// <summary>
        /// Luftgewehr auf 10 Meter
        /// </summary>
        Luftgewehr_10m,
        /// <summary>
        /// Luftpistole auf 10 Meter
        /// </summary>
        Luftpistole_10m,
        /// <summary>
        /// Zimmerstutzen auf 15 Meter
        /// </summary>
        Zimmerstutzen_15m,
        /// <summary>
        /// KK-Gewehr
        /// </summary>
        Kleinkaliber_50m,
        
    }

    /// <summary>
    /// Enumeration für alle KK-Scheiben Bundmaße
    /// </summary>
    public enum KK_Scheibe
    {
        _innen = 50,
        /// <summary>
        /// From _10 to _1 each ring adds 160: 104 + 9 × 160 = 1544.
        /// </summary>
        _10 = 104,
        _9 = 264,
        _8 = 424,
        _7 = 584,
        _6 = 744,
        _5 = 904,
        _4 = 1064,
        _3 = 1224,
        _2 = 1384,
        _1 = 1544,
        /// <summary>
        /// _black lies between _4 and _3 and does not follow the ring step.
        /// </summary>
        _black = 1124
    }

    /// <summary>
    /// Enumeration für alle LG-Scheiben Bundmaße
    /// </summary>
    public enum LG_Scheibe
    {
        /// <summary>
        /// _innen and _10 share 5, so ToString on that value may return either name. Ring step is
        /// 50: 5 + 9 × 50 = 455.
        /// </summary>
        _innen = 5,
        _10 = 5,
        _9 = 55,
        _8 = 105,
        _7 = 155,
        _6 = 205,
        _5 = 255,
        _4 = 305,
        _3 = 355,
        _2 = 405,
        _1 = 455,
        /// <summary>
        /// _black equals _4, so the two cannot be told apart once stored.
        /// </summary>
        _black = 305
    }

    /// <summary>
    /// Enumeration für alle LP-Scheiben Bundmaße
    /// </summary>
    public enum LP_Scheibe
    {
        _innen = 50,
        /// <summary>
        /// Ring step is 160: 115 + 9 × 160 = 1555. _black equals _7.
        /// </summary>
        _10 = 115,
        _9 = 275,
        _8 = 435,
        _7 = 595,
        _6 = 755,
        _5 = 915,
        _4 = 1075,
        _3 = 1235,
        _2 = 1395,
        _1 = 1555,
        _black = 595
    }

    /// <summary>
    /// Enumeration für alle LG-15m-Scheiben Bundmaße
    /// </summary>
    public enum LG15_Scheibe
    {
        /// <summary>
        /// _innen equals _10 and _black equals _6. Ring step is 90: 45 + 9 × 90 = 855.
        /// </summary>
        _innen = 45,
        _10 = 45,
        _9 = 135,
        _8 = 225,
        _7 = 315,
        _6 = 405,
        _5 = 495,
        _4 = 585,
        _3 = 675,
        _2 = 765,
        _1 = 855,
        _black = 405
    }

    /// <summary>
    /// Enumeration für alle wichtigen Kaliberbundmaße
    /// </summary>
    public enum Kaliber
    {
        /// <summary>
        /// Kaliber Luftgewehr Kaliber 4.5 mm
        /// </summary>
        LG = 45,
        /// <summary>
        /// Luftpistole Kaliber 4,5 mm
        /// </summary>
        LP = 45,
        /// <summary>
        /// Kleinkaliber 5,6mm Kaliber
        /// </summary>
        KK = 56,
    }

 

}
