namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    public enum ConnectionState
    {
        Connected,

        Disconnected,

        Reconnected
    }

    /// <summary>
    /// The values run 0 to 2 in declaration order.
    /// </summary>
    public enum DescCode
    {
        Mc5TADestAll = 0,
        Mc5TADestControlPC,
        Mc5TADestServer
    };

    /// <summary>
    /// Only the first member is fixed at 0, and every later code follows from its position.
    /// Inserting or reordering members shifts the numbers sent to the target.
    /// </summary>
    public enum CmdCode
    {
        //AT
        Mc5TACmdD_Class = 0,            // d-class, zwingend fuer Nachschuesse
        Mc5TACmdOrder,                  // order (Reihenfolge) , zwingend fuer Nachschuesse
        Mc5TACmdD,                      // d-class , optional fuer Nachschuesse (dann aber keine Probl. Walk-Erkennung)
        Mc5TACmdD_Order,                // d-class + order , optional fuer Nachschuesse (dann aber keine Probl. Walk-Erkennung)
        Mc5TACmdPenalty,
        Mc5TACmdRangeNo,                // Ritterbezirk

        //host
        Mc5TACmdContext,                // context (event id)
        Mc5TACmdQualify,
        Mc5TACmdHitInfo,                // admin
        Mc5TACmdDataS,                  // terse data
        Mc5TACmdDataL,                  // verbose data
        Mc5TACmdTEnd,                   // Schluss der Datenuebertragung
        Mc5TACmdTPrint,                 // Print-Job
        Mc5TACmdHitInsert,              // Manuelles Einfuegen Treffer
        Mc5TACmdHitRemove,              // Manuelles Entfernen Treffer
        Mc5TACmdKeyEmu,                 // Tasten Emulation
        Mc5TACmdHereAmI,                // Ich-bin-da mit Info ueber Konfiguration
        Mc5TACmdIAmDead,                // Ich-bin-weg
        Mc5TACmdGetDataL,               // Anforderung fuer verbose data eines Treffers
        Mc5TACmdTimeSync,               // Zeit von Server zum SiOutrO
        Mc5TACmdExtOrder,               // Ext-Qualifier-Order
        Mc5TACmdTPrintAck,
        Mc5TACmdSetRangeNo,             // Ritterbezirk hart setzen
        Mc5TACmdSwitchOff,              // Target Ausschalten

        //AT - laenger regeln
        Mc5TACmdStarterInfo,            // starter + late + false status info
        Mc5TACmdDataLE,                 // er gibt die extended zielbewertung (daten werden in chip gespeichert, muessen also nicht gelesen werden)
        Mc5TACmdRepeatFlag,             // Wiederholung 2.Schuss 50m
        Mc5TACmdSecurityAlarm,          // Whatever the client has to do when the postcode comes
        Mc5TACmdSetHitStatus,           // Setzen der Hitstati auf einem bestimmten Pad
        Mc5TACmdSetDefaults,            // Setzen der Default-Werte
    };

    /// <summary>
    /// Values are explicit and not contiguous: 61 and 81 are variants of 6 and 8. New members must
    /// not reuse an existing number.
    /// </summary>
    public enum MsgTyp
    {
        Mc5TargetInfoS = 1,             // Mc5TargetInfoS
        Mc5TargetInfoL = 2,             // Mc5TargetInfoL
        Mc5ServiceInfo = 3,
        Mc5MatchCommand = 4,
        Mc5ServiceCommand = 5,
        Mc5Event = 6,                   // Event DataPicker => ?
        Mc5EventOSP = 61,               // Event  OSPController => ?
        Mc5ClusterCommand = 7,
        Mc5TACommand = 8,
        Mc5TACommand81 = 81,            // Mc5TACommand
        Mc5HereAmICommand = 9,          // Mc5HereAmICommand
        Mc5MeytonMehl = 10
    };
}
