/*
 * Declares the delegate types that events across the program use. Each takes the sender first and
 * a payload: ShotEventArgs for shots; an int for a table index, progress value or battery status;
 * an Exception for progress errors; RubyConfig for online feedback; a bool for a new version; and
 * plain EventArgs for signals that carry no data.
 */
using System;

namespace ShotAnalyzer.Anlagen.Events
{
    /// <summary>
    /// PlayShot and ChangeShot have the same signature but are separate types, so one method can
    /// subscribe to both, yet an instance of one cannot be assigned to the other without being
    /// wrapped.
    /// </summary>
    public delegate void PlayShot(object sender, int tableindex);
    public delegate void ChangeShot(object sender, int tableindex);
    /// <summary>
    /// ShotHandler, AddShot, RecordCompletedHandler and the Bravorio, Fennozo and Meyton events all
    /// carry ShotEventArgs, so one method can subscribe to each.
    /// </summary>
    public delegate void ShotHandler(object sender, ShotEventArgs e);
    public delegate void UpdateProgressError(object sender, Exception exception);
    public delegate void UpdateProgress(object sender, int value);
    public delegate void ConnectedToBravorioData(object sender, EventArgs e);
    public delegate void AddShot(object sender, ShotEventArgs e);   
    public delegate void RecordCompletedHandler(object sender, ShotEventArgs e);
    public delegate void BatteryStatus(object sender, int e);
    public delegate void Output(object sender, string e);
    public delegate void AnimationCompleted(object sender, EventArgs e);
    public delegate void UploadServerConnected(object sender, EventArgs e);
    /// <summary>
    /// StartOnlineFeedback, StopOnlineFeedback and ReceiveOnlineFeedback all pass a RubyConfig, so
    /// a single method can handle all three.
    /// </summary>
    public delegate void StartOnlineFeedback(object sender, ShotAnalyzer.BE.RubyConfig e);
    public delegate void StopOnlineFeedback(object sender, ShotAnalyzer.BE.RubyConfig e);
    public delegate void RunScript(object sender, EventArgs e);   
    public delegate void ReceiveOnlineFeedback(object sender, ShotAnalyzer.BE.RubyConfig e);
    public delegate void ShowWaitPanel(object sender, EventArgs e);
    public delegate void HideWaitPanel(object sender, EventArgs e);
    public delegate void ImageSelected(object sender, Controls.SelectionArgs e);
    public delegate void HasNewVersion(object sender, bool value);
    public delegate void LoadFile(object sender, EventArgs e);

    public delegate void BravorioEvent(object sender, ShotEventArgs e);
    public delegate void FennozoEvent(object sender, ShotEventArgs e);
    public delegate void MeytonEvent(object sender, ShotEventArgs e);
    /// <summary>
    /// Unlike the Bravorio, Fennozo and Meyton events, this one carries MeytonShotsEventArgs, so a
    /// ShotEventArgs handler cannot subscribe to it.
    /// </summary>
    public delegate void MeytonShotsEvent(object sender, MeytonShotsEventArgs e);
    public delegate void SensorConnection(object sender, EventArgs e);
    public delegate void SensorOutput(object sender, SensorEventArgs e);
    public delegate void MakeBig(object sender, EventArgs e);
    public delegate void MakeSmall(object sender, EventArgs e);
}
