using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using System;
using System.Collections.Generic;

namespace GALVATRA.ShotAnalyzer.BE.Events
{
   /// <summary>
   /// Global event PlayShot
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="tableindex">tableindex</param>
   public delegate void PlayShot(object sender, int tableindex);

   /// <summary>
   /// Global event ChangeShot.
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="tableindex">tableindex</param>
   public delegate void ChangeShot(object sender, int tableindex);

   /// <summary>
   /// Global event AddManualEntryShot
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">manual entry shot data</param>
   public delegate void AddManualEntryShot(object sender, AddShotEventArg e);

   /// <summary>
   /// Global event EditManualEntryShot
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">manual entry shot data</param>
   public delegate void EditManualEntryShot(object sender, EditShotEventArg e);

   /// <summary>
   /// Global event DeleteManualEntryShot
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">manual entry shot data</param>
   public delegate void DeleteManualEntryShot(object sender, DeleteShotEventArg e);

   /// <summary>
   /// Global event AddShot
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">shot data</param>
   public delegate void AddShot(object sender, ShotEventArgs e);

   /// <summary>
   /// Global event LoadFile
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">Zero</param>
   public delegate void LoadFile(object sender, EventArgs e);

   /// <summary>
   /// Global event RunScript. Launch scripts
   /// </summary>
   /// <param name="sender">Source</param>
   public delegate void RunScript(object sender, EventArgs e);

   /// <summary>
   /// Global event ImageSelected. Let you select one of the jpeg target image.
   /// </summary>
   /// <param name="sender">Source.</param>
   /// <param name="e">Selection Event Argument.</param>
   public delegate void ImageSelected(object sender, SelectionArgs e);

   /// <summary>
   /// Global event UploadServerConnected. Raised when the upload server has been connected
   /// </summary>
   /// <param name="sender">Source.</param>
   /// <param name="e">Nothing</param>
   public delegate void UploadServerConnected(object sender, EventArgs e);

   /// <summary>
   /// Global event SensorConnection. Raised when a sensor has been connected
   /// </summary>
   /// <param name="sender">Source.</param>
   /// <param name="e">Nothing</param>
   public delegate void SensorConnection(object sender, EventArgs e);

   /// <summary>
   /// Global event ConnectedToBravorioData. Raised when the connection to BRAVORIO Data has been made
   /// </summary>
   /// <param name="sender">Source.</param>
   /// <param name="e">Nothing</param>
   public delegate void ConnectedToBravorioData(object sender, EventArgs e);

   /// <summary>
   /// Global event LaunchUpdate. Download the Setup update
   /// </summary>
   /// <param name="sender">Source.</param>
   public delegate void LaunchUpdate(object sender, EventArgs e);

   /// <summary>
   /// Global event ShowWaitPanel. Show the wait spinner panel
   /// </summary>
   /// <param name="sender">Source.</param>
   public delegate void ShowWaitPanel(object sender, EventArgs e);

   /// <summary>
   /// Global event HideWaitPanel. Hide the wait spinner panel
   /// </summary>
   /// <param name="sender">Source.</param>
   public delegate void HideWaitPanel(object sender, EventArgs e);

   /// <summary>
   /// Global event MediaStopped. Media finished playing
   /// </summary>
   /// <param name="sender">Source.</param>
   public delegate void MediaStopped(object sender, EventArgs e);

   /// <summary>
   /// GlobalEvent HasNewVersion. signals that there is a new version of the APP soft.
   /// </summary>
   public delegate void HasNewVersion(object sender, bool value);

   /// <summary>
   /// Global event ChartResize
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">Zero</param>
   public delegate void ChartResize(object sender, EventArgs e);

    /// <summary>
    /// Global event ChartSetPosition
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Zero</param>
    public delegate void ChartSetPosition(object sender, EventArgs e);

    /// <summary>
    /// Reports the progress of an update as an integer. The delegate fixes no range or unit, so the
    /// code that raises it and its subscribers must agree on the scale.
    /// </summary>
    public delegate void UpdateProgress(object sender, int value);

    /// <summary>
    /// Reports a failed update. The whole exception is passed rather than a message, so handlers
    /// can inspect its type and inner exceptions. Subscribers should expect any exception type,
    /// because the delegate does not limit it.
    /// </summary>
    public delegate void UpdateProgressError(object sender, System.Exception exception);

    /// <summary>
    /// Connection with the IROSA Centric by the shot detector
    /// </summary>
    /// <param name="sender">Source</param>
    /// <param name="e">Zero</param>
    public delegate void ConnectedToIrosa(object sender, EventArgs e);

   /// <summary>
   /// Connection with the BRAVORIO Club
   /// </summary>
   /// <param name="sender">Source</param>
   /// <param name="e">Zero</param>
   public delegate void ConnectedToBravorioClub(object sender, EventArgs e);

    /// <summary>
    /// Requests the compact display state. It is paired with MakeBig, and neither carries data, so
    /// the receiver decides what the small and big sizes are.
    /// </summary>
    public delegate void MakeSmall(object sender, EventArgs e);

    /// <summary>
    /// Requests the enlarged display state, the counterpart of MakeSmall. Raising it repeatedly
    /// carries no extra meaning, because no size or state is passed.
    /// </summary>
    public delegate void MakeBig(object sender, EventArgs e);

    /// <summary>
    /// Signals that an animation has finished. It carries no data, so a handler that serves several
    /// animations can only tell them apart by the sender.
    /// </summary>
    public delegate void AnimationCompleted(object sender, EventArgs e);

    /// <summary>
    /// Signals that a correction changed. No values are carried, so handlers must read the current
    /// correction from the sender or from shared state.
    /// </summary>
    public delegate void CorrectionChange(object sender, EventArgs e);

   /// <summary>
   /// Passes text output as a plain string instead of an EventArgs type, unlike most events here.
   /// Handlers receive only the text and the sender, with no extra context.
   /// </summary>
   public delegate void Output(object sender, string e);

   /// <summary>
   /// Called when a shoot is detected
   /// </summary>
   public delegate void ShotHandler(object sender, ShotEventArgs e);

   /// <summary>
   /// Called when a record is completed
   /// </summary>
   public delegate void RecordCompletedHandler(object sender, ShotEventArgs e);

   /// <summary>
   /// Called when a shoot is record
   /// </summary>
   public delegate void BravorioEvent(object sender, ShotEventArgs e);

   /// <summary>
   /// Called when a MEYTON shoot is received
   /// </summary>
   public delegate void MeytonEvent(object sender, ShotEventArgs e);

   /// <summary>
   /// Called when a list of MEYTON shoots is received
   /// </summary>
   public delegate void MeytonShotsEvent(object sender, MeytonShotsEventArgs e);

   /// <summary>
   /// Called when a FENNOZO shot is received. The signature matches BravorioEvent, MeytonEvent and
   /// ShotHandler, so one handler method can subscribe to all of them. A delegate instance of one
   /// of these types still cannot be assigned to another, because delegate types with the same
   /// signature are distinct types in C#.
   /// </summary>
   public delegate void FennozoEvent(object sender, ShotEventArgs e);

   /// <summary>
   /// Called to report Elridex COM STATUS and errors
   /// </summary>
   public delegate void ElridexComMessageReceived(object sender, object message);

   /// <summary>
   /// Called when a new Elridex wifi device has been deteced
   /// </summary>
   public delegate void EventElridexDeviceFound(object sender, ElridexWifiDiscoveryAnswer e);

   /// <summary>
   /// Called when the list of wifi devices is completed
   /// </summary>
   public delegate void EventElridexDevices(object sender, List<ElridexWifiDiscoveryAnswer> e);

   /// <summary>
   /// Called when a new Elridex Tap01 device has been deteced
   /// </summary>
   public delegate void EventElridexTap01DeviceFound(object sender, ElridexTap01DiscoveryAnswer e);

   /// <summary>
   /// Called when the list of Elridex Tap01 devices is completed
   /// </summary>
   public delegate void EventElridexTap01Devices(object sender, List<ElridexTap01DiscoveryAnswer> e);
}
