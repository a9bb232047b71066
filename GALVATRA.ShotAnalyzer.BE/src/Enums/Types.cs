namespace GALVATRA.ShotAnalyzer.BE.Enums
{
    /// <summary>
    /// Legt die verfügbaren Scheiben Typen fest
    /// </summary>
    public enum Target
    {
        /// <summary>
        /// Luftgewehr auf 10 Meter
        /// </summary>
        Luftgewehr10m,
        /// <summary>
        /// Luftpistole auf 10 Meter
        /// </summary>
        Luftpistole10m,
        /// <summary>
        /// Zimmerstutzen auf 15 Meter
        /// </summary>
        Zimmerstutzen15m,
        /// <summary>
        /// KK-Gewehr
        /// </summary>
        Kleinkaliber50m,
        /// <summary>
        /// Pistole auf 25 Meter
        /// </summary>
        Pistole25m,
        /// <summary>
        /// Pistole auf 25 Meter, Ringe 10 und 11 weiß im Spiegel
        /// </summary>
        Pistole25m5Ringe,
        /// <summary>
        /// Pistole auf 50 Meter
        /// </summary>
        Pistole50m,
        /// <summary>
        /// Schnellfeuerpistole 25 Meter
        /// </summary>
        SpeeddisciplineApSp,
        /// <summary>
        /// Zentralfeuerpistole 25 Meter
        /// </summary>
        CenterfireApCf,
        OrgPistol,
        /// <summary>
        /// BBR 300 Meter, Kaliber 7,62 mm
        /// </summary>
        Bbr300,
        /// <summary>
        /// ISSF 300 Meter, Kaliber 7,77 mm
        /// </summary>
        Issfkal300,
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
    /// Enumeration für alle wichtigen Kaliberbundmaße (Durchmesser in 1/10 mm)
    /// </summary>
    public enum Kaliber
    {
        /// <summary>
        /// Luftgewehr, Luftpistole und Zimmerstutzen Kaliber 4,5 mm
        /// </summary>
        Nr45 = 45,
        /// <summary>
        /// Kleinkaliber 5,6mm Kaliber
        /// </summary>
        Nr56 = 56,
        /// <summary>
        /// Kaliber 7,62 mm (BBR 300 m)
        /// </summary>
        Nr762 = 76,
        /// <summary>
        /// Kaliber 7,77 mm (ISSF 300 m)
        /// </summary>
        Nr777 = 78,
    }

    /// <summary>
    /// Disziplinen des Finales (FinalGameConfig.Disziplin); the competition service stores the
    /// number.
    /// </summary>
    public enum DisciplineEnums
    {
        Discipline10P60,
        PistolSalon,
        Disc50P,
        RotatingDeer,
    }

    /// <summary>
    /// Scheibe (Stand) eines Finalisten, RangeData.TargetNumber
    /// </summary>
    public enum FinalRanges
    {
        Range1,
        Range2,
        Range3,
        Range4,
        Range5,
        Range6,
        Range7,
        Range8,
    }

    /// <summary>
    /// Ansagen des Finales. The sound files are named after the member or its number
    /// ("LevelOk_de.mp3" or "0_de.mp3"), so the numbers stay as they are.
    /// </summary>
    public enum FinalCommands
    {
        LevelOk,
        LevelNotOk,
        LevelOkStillLeft,
        LevelOkStillRight,
        PleaseLevelGun,
        PleaseLevelGunOkLevel,
        ShootingDistance20,
        ShootingDistance30,
        ShootingDistanceCheckShooting,
        StartingPositionTargetForce,
        StartingPositionTargetForceUp,
        StartingPositionTargetForceDown,
        StartingPositionTargetForceLeft,
        StartingPositionTargetForceRight,
        StartingPositionTargetForceUpOk,
        StartingPositionTargetForceDownOk,
        ThrowMePill,
        ThrowMePill1,
        ThrowMePill2,
        ThrowMePill3,
        ThrowMePill4,
        ThrowMePill5,
        ThrowMePill9,
        ThrowMePillAgain,
        ThrowMePillRepeat,
    }
}
