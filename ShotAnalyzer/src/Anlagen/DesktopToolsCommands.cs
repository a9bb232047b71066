namespace ShotAnalyzer.Anlagen
{
    /// <summary>
    /// Enthält alle wichtigen Enums für die Kommunikation mit Siemens Final Shot
    /// </summary>
    public enum DescCode
    { 
        /// <summary>
        /// Explicit protocol codes; changing a number changes what is sent or matched. A zeroed
        /// DescCode reads as Mc5TADestAll.
        /// </summary>
        Mc5TADestAll = 0,
        Mc5TADestControlPC = 1,
        Mc5TADestServer = 2,
    }

    /// <summary>
    /// Enthält alle wichtigen Enums für die Kommunikation mit Siemens Final Shot
    /// </summary>
    public enum MsgTyp        
    {
        Mc5TargetInfoS = 1,
        Mc5TargetInfoL = 2,
        Mc5ServiceInfo = 3,
        Mc5MatchCommand = 4,
        Mc5ServiceCommand = 5,
        Mc5Event = 6,
        /// <summary>
        /// 61 and 81 sit out of numeric order next to 6 and 8. Casting an unlisted number gives an
        /// unnamed value, not an error.
        /// </summary>
        Mc5EventOSP = 61,
        Mc5ClusterCommand = 7,
        Mc5TACommand = 8,
        Mc5TACommand81 = 81,
        Mc5HereAmICommand = 9,
        Mc5MeytonMehl = 10, 
    }

    /// <summary>
    /// Enthält alle wichtigen Enums für die Kommunikation mit Siemens Final Shot
    /// </summary>
    public enum CmdCode
    {
        /// <summary>
        /// Contiguous 0 to 29; a zeroed CmdCode reads as Mc5TACmdD_Class.
        /// </summary>
        Mc5TACmdD_Class = 0,
        Mc5TACmdOrder = 1,
        Mc5TACmdD = 2,
        Mc5TACmdD_Order = 3,
        Mc5TACmdPenalty = 4,
        Mc5TACmdRangeNo = 5,
        Mc5TACmdContext = 6,
        Mc5TACmdQualify = 7,
        Mc5TACmdHitInfo = 8,
        Mc5TACmdDataS = 9,
        Mc5TACmdDataL = 10,
        Mc5TACmdTEnd = 11,
        Mc5TACmdTPrint = 12,
        Mc5TACmdHitInsert = 13,
        Mc5TACmdHitRemove = 14,
        Mc5TACmdKeyEmu = 15,
        Mc5TACmdHereAmI = 16,
        Mc5TACmdIAmDead = 17,
        Mc5TACmdGetDataL = 18,
        Mc5TACmdTimeSync = 19,
        Mc5TACmdExtOrder = 20,
        Mc5TACmdTPrintAck = 21,
        Mc5TACmdSetRangeNo = 22,
        Mc5TACmdSwitchOff = 23, 
        Mc5TACmdStarterInfo = 24,
        Mc5TACmdDataLE = 25, 
        Mc5TACmdRepeatFlag = 26,
        Mc5TACmdSecurityAlarm = 27,
        Mc5TACmdSetHitStatus = 28,
        Mc5TACmdSetDefaults = 29,
    }
}
