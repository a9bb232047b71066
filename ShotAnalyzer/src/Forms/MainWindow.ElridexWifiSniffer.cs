/*
 * Handles traffic from an Elridex Wi-Fi sniffer and sensor providers inside the main window,
 * turning decoded packets into calibration updates, on-screen device status and aiming traces.
 * Command packets update and save ElridexExpertConfigurationProvider settings directly on the
 * raising thread. Realtime, no-data and event packets are preprocessed by ElridexW2Processor and
 * then marshalled to the window's Dispatcher. ProcessWifiDataPackage turns each realtime sample
 * into an ElridexComMessage, which ProcessElridexComMessage handles. That handler uses the fields
 * IsAiming, ignoreRealTimeData, mIsAimingStart and mButtonEnableFalse to start aiming, add trace
 * points, score shots and hand finished sequences to ShotSourceProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums.Elridex;
using GALVATRA.ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.BLL.Elridex.Converter;
using ShotAnalyzer.BLL;


namespace ShotAnalyzer.Forms
{
    public partial class MainWindow
    {
        /// <summary>
        /// Runs on whatever thread raises the event and changes configuration from there; only
        /// Target.ReInit is marshalled to the Dispatcher. In Debug mode every packet's CsvLine is
        /// logged before it is decoded.
        /// </summary>
        private void ElridexSnifferProvider_OnCommandAnserReceived(object sender, ElridexWifiCommandAnswer e)
        {
            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
            {
                elridexWifiLogProvider.LogCommand(e.CsvLine);
            }
            // Requests sent to the device are mirrored into the local configuration so it matches
            // what the unit was told. The early return at the end of this block keeps responses
            // and requests apart.
            if (e.CommandToDevice)
            {
                // The decoded header supplies Value and Index for the center write and Datas for
                // the supported-target read. The branch is chosen by e.CommandId, not by the
                // decoded header.
                var command = new ElridexWifiCommandConverter().ConvertBytes<ElridexWifiRequestHeader>(e.Data, null);
                var commandType = e.CommandId;


                switch (commandType)
                {
                    case 0x8c: // Write Center
                        // The raw Value and Index are stored unchanged as CenterShotX/Y before
                        // they are scaled into CenterX/Y below.
                        ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationConfiguration.CenterShotX = (float)command.Value;
                        ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationConfiguration.CenterShotY = (float)command.Index;
                        // Uses the Target stored by the supported-target case and the LensDistance
                        // stored by the calibration-read response, so the result depends on what
                        // was received earlier. Example: Distance 10 and LensDistance 50 give
                        // ratio 10 / 0.05 = 200.
                        var ratio = ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.Target.Distance / (ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance * 0.001);
                        // With ratio 200, a Value of 100 gives 100 * 0.006 * 200 = 120, rounded to
                        // a whole number with Math.Round.
                        var centerX = Math.Round(command.Value * 0.006 * ratio, 0);
                        var centerY = Math.Round(command.Index * 0.006 * ratio, 0);
                        ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationConfiguration.CenterX = (float)centerX;
                        ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationConfiguration.CenterY = (float)centerY;
                        // Saves once, after all four center fields are set, so the stored
                        // configuration holds the whole set.
                        ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.Save();
                        break;

                    case 0xc0: // Read Supported Target

                        var supportedTargetConverter = new SupportedTargetConverter();
                        // Both a null Datas and a null conversion result leave the stored Target
                        // unchanged and skip saving.
                        if (command.Datas != null)
                        {
                            var supportedTarget = supportedTargetConverter.ConvertBytes<ElridexWifiSupportedTarget>(command.Datas, null);
                            if (supportedTarget != null)
                            {
                                // Replaces the Target object that the center-write case reads its
                                // Distance from.
                                ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.Target = supportedTarget;
                                ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.Save();
                            }
                        }
                        break;

                    case 0xc1: // Write Mode
                        // Any mode other than Calibration or CamCalibration clears
                        // IsCalibrationMode. In that case the target is not reinitialised.
                        ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.IsCalibrationMode = command.Value == (int) ElridexWifiCalibrationMode.Calibration || command.Value == (int) ElridexWifiCalibrationMode.CamCalibration;
                        if(ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.IsCalibrationMode)
                        {
                            // Target is a UI element, so ReInit(true) is queued on the Dispatcher
                            // instead of being called on the event thread.
                            this.Dispatcher.BeginInvoke(new Action<bool>(Target.ReInit), true);
                        }
                        break;
                }
                // Without this return, a request would fall through into the response switch
                // below.
                return;
            }

            {
                var commandType = e.CommandId;

                switch (commandType)
                {
                    case 0x52: // Read Calibration from unit
                        // Only a header length of exactly 8 is decoded; any other length is
                        // ignored and nothing is saved.
                        if (e.ElridexWifiResponseHeader.Length == 8)
                        {
                            // Copies only CenterX, CenterY and LensDistance into the stored
                            // calibration values; the stored Target and other fields are kept.
                            var calibration = new CalibrationValuesConverter().ConvertBytes<ElridexWifiCalibrationValues>(e.Data, null);
                            ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.CenterX = calibration.CenterX;
                            ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.CenterY = calibration.CenterY;
                            ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.ActualConfig.ElridexWifiCalibrationValues.LensDistance = calibration.LensDistance;
                            ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexExpertConfigurationProvider.Save();
                        }
                        break;

                    case 0x50: // Device Information
                        // The device information is converted even outside Debug mode, but it is
                        // only used for logging.
                        var information = new DeviceInformationConverter().ConvertBytes<ElridexWifiDeviceInformation>(e.Data, null);
                        if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug && information != null)
                        {
                            ShotAnalyzer.BLL.ProviderFactory.Instance.LoggerProvider.Log(information.ToString());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Calibration samples are preprocessed only to keep the processor's state current. The
        /// returned data is discarded; only the matching device indicator is shown, and no trace
        /// point is produced.
        /// </summary>
        private void ElridexSnifferProvider_OnCalibrationDataReceived(object sender, ElridexWifiRealTimeData e)
        {
            // WithElridexTap01 chooses how the processor treats the sample. It also chooses which
            // device indicator is shown.
            ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.PreProcessRealtimeData(e, ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01);
            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
            {
                this.Dispatcher.BeginInvoke(new Action(ShowElridexTap01Device));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(ShowElridexDevice));
            }
        }

        /// <summary>
        /// Preprocessing happens on the event thread. Only the processed sample, wrapped in a
        /// one-element list, crosses to the UI thread.
        /// </summary>
        private void ElridexSnifferProvider_OnRealtimeDataReceived(object sender, ElridexWifiRealTimeData e)
        {
            var elements = new List<ElridexWifiRealTimeData>();
            var data = ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.PreProcessRealtimeData(e, ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01);
            elements.Add(data);
            // BeginInvoke queues the work without waiting, so samples reach
            // ProcessWifiDataPackages in the order they were queued.
            this.Dispatcher.BeginInvoke(new Action<List<ElridexWifiRealTimeData>>(ProcessWifiDataPackages), elements);
        }

        /// <summary>
        /// No-data packets still carry voltage and power-off time, so they are forwarded to the UI
        /// thread to refresh those displays.
        /// </summary>
        private void ElridexSnifferProvider_OnRealtimeNoDataReceived(object sender, ElridexWifiRealTimeNoData e)
        {
            this.Dispatcher.BeginInvoke(new Action<ElridexWifiRealTimeNoData>(ProcessRealtimeNoData), e);
        }

        /// <summary>
        /// Runs on the UI thread and handles the samples in list order, one by one.
        /// </summary>
        private void ProcessWifiDataPackages(List<ElridexWifiRealTimeData> e)
        {
            foreach (var realtimeData in e)
            {
                ProcessWifiDataPackage(realtimeData);
            }
        }

        /// <summary>
        /// Runs a small state machine on IsAiming. A rising edge of e.IsAiming sends AimingStart, a
        /// falling edge sends AimingStop, and samples in between become trace points. A shot opens
        /// a one-second window, after which later samples are ignored until the next rising edge.
        /// </summary>
        private void ProcessWifiDataPackage(ElridexWifiRealTimeData e)
        {
            // Any realtime sample means the device is active, so the voltage display is refreshed
            // and any power-off countdown is hidden.
            UpdateVoltage(e.Voltage);
            HidePowerOffTime();
            var message = new ElridexComMessage
            {
                Ticks = e.ReceiveTime.Ticks
            };
            // On the rising edge, both the ignore flag and the post-shot deadline are reset.
            // Otherwise a deadline left over from the previous shot would cut off the new sequence
            // at once.
            if (!IsAiming && e.IsAiming)
            {
                IsAiming = true;
                
                ignoreRealTimeData = false;
                maxTimeAfterShotReceived = DateTime.MinValue;
                message.Reason = (uint)ElridexComReason.AimingStart;
                ProcessElridexComMessage(message);
                // The debug log file is numbered one past the current shot count. Example: with 7
                // recorded shots the new file is created for shot 8.
                var lastShotNr = ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Shots.Count;
                if (!ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.IsCalibrationMode && ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    elridexWifiLogProvider.CreateNewFile(lastShotNr + 1);
                }
            }
            else if (IsAiming && !e.IsAiming)
            {
                // On the falling edge, AimingStop is sent only if the post-shot timeout has not
                // already sent one, so a sequence never ends twice.
                IsAiming = false;
                if (!ignoreRealTimeData)
                {
                    message.Reason = (uint)ElridexComReason.AimingStop;
                    ProcessElridexComMessage(message);
                }
            }
            // True for every sample of an ongoing aiming sequence, including the one that started
            // it on the rising edge above.
            if (IsAiming && e.IsAiming)
            {
                // Uses the rotated coordinates. The point starts as a green NoHit trace, and its
                // result is replaced only if the sample is a shot.
                var aimPoint = new ElementTrace(e.ReceiveTime, e.XRotated, e.YRotated, System.Drawing.Color.Green, false, ShotValue.NoHit);
                // Smooths X and Y in place before the point is scored, so a shot's value is
                // computed from the filtered position.
                ApplyFilter(aimPoint);
                if (e.IsShot)
                {
                    aimPoint.IsShot = true;
                    aimPoint.Result = ShotAnalyzer.BLL.ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)aimPoint.X, (float)aimPoint.Y), ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualTargetType, ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualKaliber);
                    // Samples at or after one second past the shot end the sequence, even if the
                    // device still reports aiming.
                    maxTimeAfterShotReceived = aimPoint.Time.AddSeconds(1.00);
                }

                if (maxTimeAfterShotReceived != DateTime.MinValue)
                {
      
                    // The shot sample itself always passes, because its deadline lies one second
                    // after its own time.
                    if (aimPoint.Time.Ticks >= maxTimeAfterShotReceived.Ticks)
                    {
                        if (!ignoreRealTimeData)
                        {
                            ignoreRealTimeData = true;
                            message.Reason = (uint)ElridexComReason.AimingStop;
                            ProcessElridexComMessage(message);
                        }
                        // This return also skips the debug CsvLine logging at the end of the
                        // method, so samples after the deadline are not written to the log.
                        return;
                    }
                }
                
                // Each point is sent synchronously through ProcessElridexComMessage. A shot uses
                // ShotReceived and all other points use AimingPositionReceived.
                message.AimingPoint = aimPoint;
                message.Reason = (uint)(e.IsShot ? ElridexComReason.ShotReceived : ElridexComReason.AimingPositionReceived);
                ProcessElridexComMessage(message);
            }
            // Calibration-mode samples are never written to the per-shot log created on the rising
            // edge.
            if (!ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.IsCalibrationMode && ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
            {
                elridexWifiLogProvider.Log(e.CsvLine);
            }
        }


        /// <summary>
        /// Keeps the five most recent raw points in filterBuffer. Once the buffer is full, it
        /// replaces the element's X/Y with the mean of the last two raw points. Until five points
        /// have arrived, the element stays unchanged.
        /// </summary>
        private void ApplyFilter(ElementTrace element)
        {
            int filterLength = 5;
            
            // Dropping the oldest entry before adding keeps the buffer at most five long. A clone
            // is stored, so later in-place changes to the element do not alter the buffer.
            if (filterBuffer.Count >= filterLength)
            {
                filterBuffer = filterBuffer.Skip(1).ToList();
            }

            filterBuffer.Add(element.Clone());

            // Integer division gives 5/2 = 2 and 5/5 = 1. With five entries, from = 3 and the end
            // index count = 4, so indices 3 and 4 (the previous point and the current one) are
            // averaged.
            var from = Math.Max(0, filterBuffer.Count - filterLength / 2);
            var count = Math.Max(0, filterBuffer.Count - filterLength / 5);

            // This check comes after the add, so the first four points are still buffered even
            // though they are returned unfiltered.
            if (filterBuffer.Count < filterLength)
            {
                return;
            }
            var x = 0d;
            var y = 0d;
            for (int i = from; i <= count; i++)
            {
                x += filterBuffer[i].X;
                y += filterBuffer[i].Y;
            }

            // Divides by the number of indices summed, from..count inclusive. With from 3 and
            // count 4 that is 2.
            x /= (count - from + 1);
            y /= (count - from + 1);

            element.X = x;
            element.Y = y;
        }


        /// <summary>
        /// The begin-ticks reset happens on the event thread, before the event is queued. This way
        /// samples preprocessed afterwards already see the reset.
        /// </summary>
        private void ElridexSnifferProvider_OnEventDataReceived(object sender, ElridexWifiEventData e)
        {
            // TargetChange and package id 0xff both reset the processor's begin ticks.
            if (e.PackageId == ElridexWifiEventPackageTypes.TargetChange || (int)e.PackageId == 0xff)
            {
                ShotAnalyzer.BLL.ProviderFactory.Instance.ElridexW2Processor.ResetBeginTicks();
            }
            this.Dispatcher.BeginInvoke(new Action<ElridexWifiEventData>(ProcessEventData), e);
        }

        /// <summary>
        /// Runs on the UI thread. Every event updates the voltage display; the power-off countdown
        /// is then either hidden or refreshed.
        /// </summary>
        private void ProcessEventData(ElridexWifiEventData e)
        {
            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
            {
                elridexWifiLogProvider.Log(e.CsvLine);
            }
            UpdateVoltage(e.Voltage);

            // Package id 0xff hides the countdown and skips the DevicePowerOffTime update.
            if ((int)e.PackageId == 0xff)
            {
                HidePowerOffTime();
                return;
            }
            
            UpdatePowerOffTime(e.DevicePowerOffTime);
        }

        /// <summary>
        /// The W2 indicator is shown only while mStartAnlagenWorker is set. The visibility check
        /// avoids reassigning a value that is already set.
        /// </summary>
        private void ShowElridexDevice()
        {
            if (Target.ActiveW2.Visibility != Visibility.Visible && mStartAnlagenWorker)
            {
                Target.ActiveW2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rule as ShowElridexDevice, for the Tap01 indicator.
        /// </summary>
        private void ShowElridexTap01Device()
        {
            if (Target.ActiveTap01.Visibility != Visibility.Visible && mStartAnlagenWorker)
            {
                Target.ActiveTap01.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapses both indicators, whichever device type is configured.
        /// </summary>
        private void HideElridexDevice()
        {
            if (Target.ActiveW2.Visibility != Visibility.Collapsed)
            {
                Target.ActiveW2.Visibility = Visibility.Collapsed;
            }

            if (Target.ActiveTap01.Visibility != Visibility.Collapsed)
            {
                Target.ActiveTap01.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the indicator for the configured device type and maps the voltage to one of six
        /// battery images. A voltage of 0 shows the indicator but leaves the battery image and its
        /// visibility unchanged.
        /// </summary>
        private void UpdateVoltage(double voltage)
        {
            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithElridexTap01)
            {
                ShowElridexTap01Device();
            }
            else
            {
                ShowElridexDevice();
            }
            if(voltage == 0)
            {
                return;
            }
            if (Target.Voltage.Visibility != Visibility.Visible)
            {
                Target.Voltage.Visibility = Visibility.Visible;
            }

            // Range 3.2 V to 4.1 V, span 0.9. After rounding to one decimal, the thresholds are
            // 4.1 (100), 3.9 (80), 3.7 (60), 3.6 (40) and 3.4 (20); anything lower shows 0.png.
            var minV = 3.2;
            var maxV = 4.1;
            var spannungsbereich = maxV - minV;
            var imageName = string.Empty;
            // Example: 3.65 V fails 4.1, 3.9 and 3.7 but passes 3.6, so 40.png is chosen.
            if (voltage >= maxV)
            {
                imageName = "100.png";
            }
            else if (voltage >= Math.Round((maxV - spannungsbereich * 0.2), 1))
            {
                imageName = "80.png";
            }
            else if (voltage >= Math.Round((maxV - spannungsbereich * 0.4), 1))
            {
                imageName = "60.png";
            }
            else if (voltage >= Math.Round((maxV - spannungsbereich * 0.6), 1))
            {
                imageName = "40.png";
            }
            else if (voltage >= Math.Round((maxV - spannungsbereich * 0.8), 1))
            {
                imageName = "20.png";
            }
            else
            {
                imageName = "0.png";
            }

            // The image is loaded only when the chosen name changes. lastImageName is updated even
            // if no image was assigned.
            if (lastImageName != imageName)
            {
                var image = GetPicture(imageName);
                if (image != null)
                {
                    Target.Voltage.Source = image;
                }
                lastImageName = imageName;
            }
        }

        /// <summary>
        /// Only countdowns under one hour are shown, formatted as minutes and seconds.
        /// DateTime.MinValue or any time with a nonzero hour hides the label instead.
        /// </summary>
        private void UpdatePowerOffTime(DateTime time)
        {
            if (time == DateTime.MinValue || time.Hour > 0)
            {
                HidePowerOffTime();
                return;
            }
            if (Target.PowerOffTimer.Visibility != Visibility.Visible)
            {
                Target.PowerOffTimer.Visibility = Visibility.Visible;
            }
            // Example: a time of 00:04:07 is shown as "04:07".
            Target.PowerOffTimer.Content = time.ToString("mm:ss");
        }

        private void HidePowerOffTime()
        {
            if (Target.PowerOffTimer.Visibility != Visibility.Collapsed)
            {
                Target.PowerOffTimer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on the UI thread for no-data packets. It logs in Debug mode, then refreshes the
        /// voltage and countdown displays in the same way event packets do.
        /// </summary>
        private void ProcessRealtimeNoData(ElridexWifiRealTimeNoData e)
        {
            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
            {
                elridexWifiLogProvider.Log(e.CsvLine);
            }
            UpdateVoltage(e.Voltage);
            UpdatePowerOffTime(e.DevicePowerOffTime);
        }

        /// <summary>
        /// Builds a pack URI into the application's Images/Battery resources. A new BitmapImage is
        /// created on each call.
        /// </summary>
        private BitmapImage GetPicture(string name)
        {
            return new BitmapImage(new Uri(@"pack://application:,,,/ShotAnalyzer;component/Images/Battery/" + name));
        }

        /// <summary>
        /// Messages from the com provider go through the same handler as the Wi-Fi samples, so both
        /// sources share the aiming state fields.
        /// </summary>
        private void ElridexComProvider_OnReceived(object sender, object message)
        {
            var elridexComMessage = message as ElridexComMessage;
            if (elridexComMessage == null)
            {
                return;
            }
            // Invoke blocks the calling thread until the message is processed. Objects that are
            // not a ElridexComMessage are ignored.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<ElridexComMessage>(ProcessElridexComMessage), elridexComMessage);
        }

        /// <summary>
        /// Marks a sequence as started and locks the navigation controls for its length. It also
        /// starts shot recording and resets the target's aiming view.
        /// </summary>
        private void StartAiming()
        {
            mIsAimingStart = true;
            EnableButtons(false);
            mButtonEnableFalse = true;
            ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.StartRecord();
            Target.StartAiming();

            // Sound
            mCanPlaySound = false;
            // Sound may only play while a holding area is both in use and active; every other case
            // keeps it off.
            if (Target.UseHoldingArea && Target.IsHoldingAreaActive)
            {
                mCanPlaySound = true;
            }
        }

        /// <summary>
        /// Dispatches on Reason. Every exception is caught, so one bad message does not end the
        /// caller's processing. Errors are logged only in Debug mode.
        /// </summary>
        private void ProcessElridexComMessage(ElridexComMessage elridexComMessage)
        {
            try
            {
                switch (elridexComMessage.Reason)
                {
                    case (int)ElridexComReason.AimingStart:
                        StartAiming();
                        break;
                    // Ending aiming always turns sound off and re-enables the controls. The
                    // sequence is only handed to ShotSourceProvider when this branch started it.
                    case (int)ElridexComReason.AimingStop:
                        mCanPlaySound = false;
                        // With a holding area active, both channels are muted, because the sound
                        // was allowed to play during aiming.
                        if (Target.UseHoldingArea && Target.IsHoldingAreaActive)
                        {
                            ShotAnalyzer.BLL.ProviderFactory.Instance.SoundProvider.LeftVolume = 0;
                            ShotAnalyzer.BLL.ProviderFactory.Instance.SoundProvider.RightVolume = 0;
                        }
                        // Short-circuiting means Target.StopAiming runs only when mIsAimingStart
                        // is set. In OnlyTV mode, completion is instead done by the ShotReceived
                        // case.
                        if (mIsAimingStart && Target.StopAiming() && !Target.OnlyTV)
                        {
                            
                            mIsAimingStart = false;
                            var element = Target.Elemente.FirstOrDefault(n => n.Result != ShotValue.NoHit);
                            // In WithoutElectronicMachine mode, the first scored trace element's
                            // AnlagenShot is passed to Step2Completed before Step1Completed
                            // receives all elements.
                            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine && element != null)
                            {
                                ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Step2Completed(element.AnlagenShot, string.Empty);
                            }
                            ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Step1Completed(Target.Elemente);
                        }
                        EnableButtons(true);
                        mButtonEnableFalse = false;
                        break;

                    // Position samples that arrive while the controls are unlocked, for example
                    // without a preceding AimingStart, start aiming on their own.
                    case (int)ElridexComReason.AimingPositionReceived:
                        
                        // In IsOnlyShot mode, aiming positions are dropped entirely. Only shots
                        // reach the target.
                        if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsOnlyShot)
                        {
                            return;
                        }
                        if (!mButtonEnableFalse)
                        {
                            EnableButtons(false); 
                            mButtonEnableFalse = true;
                            StartAiming();
                        }
                        
                        // AddElement is queued rather than called, so the point is added after the
                        // current dispatcher operation finishes.
                        if (mIsAimingStart)
                        {
                            this.Dispatcher.BeginInvoke(new Action<ElementTrace, bool>(Target.AddElement), elridexComMessage.AimingPoint, false);
                        }
                        break;

                    // A shot stops any playing sound and tags the point with the current match
                    // flag, which MatchBtn_Click sets. The point is then queued on the target as a
                    // shot.
                    case (int)ElridexComReason.ShotReceived:
                        mCanPlaySound = false;
                        if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.GenerateSound)
                        {
                            ShotAnalyzer.BLL.ProviderFactory.Instance.SoundProvider.Stop();
                        }
                        
                        var elem = elridexComMessage.AimingPoint;
                        elem.IsMatch = ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch;
                        // Without an electronic machine, the new shot receives a machine-shot
                        // position derived from the most recent manual correction.
                        if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
                        {
                            // Picks the last shot entry that contains a scored, manually corrected
                            // element, then takes the first such element inside it. If there is
                            // none, the Value check below skips the derivation.
                            var targetReachedElement = ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.LastOrDefault(m => m.Result != ShotValue.NoHit && m.AnlagenShot != null && m.AnlagenShot.IsManualCorrection) != null);
                            if (targetReachedElement.Value != null)
                            {
                                var shot = targetReachedElement.Value.FirstOrDefault(n => n.Result != ShotValue.NoHit && n.AnlagenShot != null && n.AnlagenShot.IsManualCorrection);
                                if (shot != null)
                                {
                                    elem.AnlagenShot = new AnlagenShot();
                                    // Moves the new trace point by the same offset as that
                                    // correction. Example: a corrected shot at trace X 10 and
                                    // AnlagenShot X 12 gives offset +2, so a new trace X of 5
                                    // yields AnlagenShot X 7.
                                    elem.AnlagenShot.X = elem.X + (shot.AnlagenShot.X - shot.X);
                                    elem.AnlagenShot.Y = elem.Y + (shot.AnlagenShot.Y - shot.Y);
                                    // The derived position is scored with the same target type and
                                    // caliber as the trace point. Lane is fixed to "1".
                                    elem.AnlagenShot.Result = ShotAnalyzer.BLL.ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)elem.AnlagenShot.X, (float)elem.AnlagenShot.Y), ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualTargetType, ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualKaliber);
                                    elem.AnlagenShot.Time = elem.Time;
                                    elem.AnlagenShot.ReseiveTime = elem.Time;
                                    elem.AnlagenShot.Match = elem.IsMatch;
                                
                                    elem.AnlagenShot.Lane = "1";
                                }
                            }
                        }
                        
                        
                        
                        this.Dispatcher.BeginInvoke(new Action<ElementTrace, bool>(Target.AddElement), elem, true);

                        // In OnlyTV mode the shot itself completes the sequence, because no
                        // AimingStop handling finishes it there. Step2Completed gets null here
                        // instead of an element's AnlagenShot.
                        if (Target.OnlyTV && mIsAimingStart && Target.StopAiming())
                        {
                            mIsAimingStart = false;
                            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.WithoutElectronicMachine)
                            {
                                if(Target.Elemente.Where(n=>n.Result != ShotValue.NoHit).FirstOrDefault() != null)
                                {
                                    ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Step2Completed(null, string.Empty);
                                }
                            }
                            ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.Step1Completed(Target.Elemente);
                            EnableButtons(true);
                            mButtonEnableFalse = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed. Outside Debug mode they leave no record at all.
                if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Debug)
                {
                    ShotAnalyzer.BLL.ProviderFactory.Instance.LoggerProvider.Log(ex);
                }
            }
        }

        /// <summary>
        /// Invoke blocks the sensor thread until the NOK image is set.
        /// </summary>
        private void SensorProvider_OnDisconnected(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                MTriggerStatus.Source = new BitmapImage(new Uri(@"pack://application:,,,/ShotAnalyzer;component/Images/Battery/Trigger_NOK.png"));
            }));
        }

        /// <summary>
        /// Runs ShowTriggerSensorChart synchronously on the UI thread.
        /// </summary>
        private void SensorProvider_OnConnected(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(ShowTriggerSensorChart));
        }

        /// <summary>
        /// Shows the OK trigger image, stretches the target over four grid rows, reveals the
        /// trigger sensor view and hides the wait overlay.
        /// </summary>
        private void ShowTriggerSensorChart()
        {
            MTriggerStatus.Source = new BitmapImage(new Uri(@"pack://application:,,,/ShotAnalyzer;component/Images/Battery/Trigger_OK.png"));
            Target.SetValue(Grid.RowSpanProperty, 4);
            TriggerSensor.Visibility = Visibility.Visible;
            HideWaitInfoControl(this, null);
        }

        /// <summary>
        /// Sensor samples are passed to the target only while it is visible; otherwise they are
        /// dropped.
        /// </summary>
        private void OnSerialSensorDataReceived(object sender, SerialSensorData e)
        {
            if (Target.Visibility == Visibility.Visible)
            {
                Target.UpdateSensor(e);
            }
        }

        /// <summary>
        /// Send priority places the error ahead of other queued dispatcher work.
        /// </summary>
        private void SensorProvder_OnError(object sender, string e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action<string>(ShowSensorError), e);
        }

        /// <summary>
        /// Shows the error text in the wait overlay without its animation. It then reuses the
        /// disconnect handler to show the NOK trigger image.
        /// </summary>
        private void ShowSensorError(string e)
        {
            WaitInfoText.Text = e;
            WaitInfoControl.Visibility = Visibility.Visible;
            GifAnimation.Visibility = Visibility.Collapsed;
            // Called on the UI thread, so the Dispatcher.Invoke inside runs the image update
            // directly.
            SensorProvider_OnDisconnected(this, null);
        }

        /// <summary>
        /// Pushes the current target type, caliber and configuration into both the table and its
        /// target image before refreshing. It then selects the first row.
        /// </summary>
        private void UpdateShotTable(bool force = false)
        {
            ShotTable.TargetType = ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualTargetType;
            ShotTable.Kaliber = ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualKaliber;
            ShotTable.TargetImage.TargetType = ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualTargetType;
            ShotTable.TargetImage.Kaliber = ShotAnalyzer.BLL.ProviderFactory.Instance.TargetProvider.ActualKaliber;
            ShotTable.Configuration = ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            ShotTable.Refresh(false);
            ShotTable.SelectFirst();
        }

        /// <summary>
        /// Switches recording into match mode: the start time is taken now and IsElridexMatch is
        /// set, which ShotReceived copies onto every later shot. The target is then reset without
        /// probe state.
        /// </summary>
        private void MatchBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.StartMatch = DateTime.Now;
                // The match button is hidden once pressed, so a running match cannot be started
                // again from it.
                ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.IsElridexMatch = true;
                MatchBtn.Visibility = Visibility.Collapsed;
                Target.ManuelProbeSign = true;
                Target.IsProbe = false;
                Target.ReInit(false);
                // Start manual entry 
                if (!ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomatic)
                {
                    ManualEntryView.StartMatch();
                }
                mRunMatchScript = true;
            }
            catch (Exception ex)
            {
                // Unlike ProcessElridexComMessage, failures here are logged regardless of Debug.
                ShotAnalyzer.BLL.ProviderFactory.Instance.LoggerProvider.Log(ex);
            }
        }

        /// <summary>
        /// Does nothing when automatic correction is enabled. Otherwise it syncs the last Elridex
        /// trace with the real shot and redraws the table.
        /// </summary>
        private void CorrectionBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ShotAnalyzer.BLL.ProviderFactory.Instance.ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
            {
                return;
            }

           ShotAnalyzer.BLL.ProviderFactory.Instance.ShotSourceProvider.SyncLastElridexTraceWithRealShot();
            // The selected index is saved before Refresh(true) and restored afterwards, so the
            // user's row stays selected and scrolled into view.
            var index = ShotTable.SerienTable.SelectedIndex;
            ShotTable.Refresh(true);
            ShotTable.SerienTable.SelectedIndex = index;
            ShotTable.SerienTable.ScrollIntoView(ShotTable.SerienTable.SelectedItem);
        }

        /// <summary>
        /// Turns all navigation buttons and menus on or off together. TrefferbilderBtn acts as the
        /// marker for the whole group.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            // If the marker already has the requested state, nothing changes. A control set apart
            // from the group would therefore not be brought back in line.
            if (TrefferbilderBtn.IsEnabled == enable)
            {
                return;
            }
            TrefferbilderBtn.IsEnabled = enable;     
            SchuetzenansichtBtn.IsEnabled = enable;
            ScheibensichtBtn.IsEnabled = enable;       
            PyramidGameBtn.IsEnabled = enable;
            TennisGameBtn.IsEnabled = enable;
            FallDownGameBtn.IsEnabled = enable;
            TenthsGameBtn.IsEnabled = enable;
            Spread.IsEnabled = enable;
            Diary.IsEnabled = enable;
            ViewDiffBtn.IsEnabled = enable;
            BuliGameBtn.IsEnabled = enable;
            FinalGameBtn.IsEnabled = enable;
            ReachTargetGameBtn.IsEnabled = enable;
            ManualEntry.IsEnabled = enable;
            MenueItem_Konfiguration.IsEnabled = enable;
            MenueItem_Language.IsEnabled = enable;
            MenueItem_Datei.IsEnabled = enable;
            MenueItem_Help.IsEnabled = enable;
            MenueItem_Datenverwaltung.IsEnabled = enable;
            MenueItem_Sichten.IsEnabled = enable;
            MenueItem_Spiele.IsEnabled = enable;
            MenueItem_Konfiguration_EinstellungenDiverse.IsEnabled = enable;
            MenueItem_Konfiguration_Anlagen.IsEnabled = enable;
            MenueItem_Konfiguration_Munitionstest.IsEnabled = enable;
        }
    }
}
