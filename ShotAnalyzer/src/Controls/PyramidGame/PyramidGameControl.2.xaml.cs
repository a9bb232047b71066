/*
 * Runs a shooting game in which a pyramid of blocks labelled with shot values is built on a
 * physics canvas, and each incoming shot knocks down a block whose label matches its value.
 * InitControl stops any running worker threads and ReInit clears old blocks, shot markers and
 * banners from both the simulator and the canvas. InitQuater then lays out the rows and starts
 * DoWork, which adds one row at a time through the Dispatcher before it lets shots in. AddShot
 * picks a matching or nearest lower block, schedules its removal, updates the multiplied score and
 * colours the shot icon. RemoveControl takes finished blocks away, decides when the round ends,
 * updates the high-score list and starts DoPlay to show the shot markers again; the high-score
 * panel lists the entries for each minimum value and direction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Linq;
using ShotAnalyzer.BE;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.Utilities;
using Expression.Samples.Physics;
using Expression.Samples.Physics.Behaviors;
using System.Windows.Interactivity;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using ShotAnalyzer.BE.AppProperties;

namespace ShotAnalyzer.Controls.PyramidGame
{
    /// <summary>
    /// Interaktionslogik für PyramidGameControl.xaml
    /// </summary>
    public partial class PyramidGameControl : UserControl
    {   
        /// <summary>
        /// Used together with Kaliber to compute a shot value from the trace's X/Y position when
        /// the trace carries no device result.
        /// </summary>
        public Enums.Target TargetType { get; set; }
      
        public Enums.Kaliber Kaliber { get; set; }
   
        /// <summary>
        /// Raised by InitControl, but only when a build thread exists; DoTestWork checks it before
        /// and after each replayed shot. Button_Click_1 clears it again.
        /// </summary>
        private bool mTestThreadStop;
              
        /// <summary>
        /// Runs DoWork; created by InitQuater and ReSize, and aborted by InitControl.
        /// </summary>
        private Thread mThread;
        /// <summary>
        /// Runs DoPlay after a round that ended by clearing the pyramid.
        /// </summary>
        private Thread mPlayThread;
        /// <summary>
        /// Runs DoTestWork, started from Button_Click_1.
        /// </summary>
        private Thread mTestThread;
        /// <summary>
        /// Created anew each time InitHighScoreContent builds the panel.
        /// </summary>
        private ComboBox HighScoreMinValues;
       
        /// <summary>
        /// Lowest block label. InitQuater rounds it to one decimal, and together with IsRevert it
        /// keys the high-score entry.
        /// </summary>
        public double MinValue { get; set; }
        
        /// <summary>
        /// When true, the rows run from the highest value down, so the highest value gets the
        /// widest row; when false, MinValue gets the widest row.
        /// </summary>
        public bool IsRevert { get; set; }

        /// <summary>
        /// Blocks still in play. RemoveControl takes entries out, and an empty list ends the round
        /// as finished.
        /// </summary>
        private List<PyramidControl> mList;
        
        /// <summary>
        /// One marker per accepted shot. Its count is capped at 30 and is the index of the next
        /// icon in mDiabolos.
        /// </summary>
        private List<ShotControl> mShots;
        
        /// <summary>
        /// The 30 shot icons shown in DisplayShots, in the same order as that panel's children.
        /// </summary>
        private List<Image> mDiabolos;

        /// <summary>
        /// Edge length of blocks and shot markers, and the height of the finish banner.
        /// </summary>
        private double mControlWidth;

        private Random mRand;

        private double mScore;

        /// <summary>
        /// Starts at 1, grows by one after each hit and drops back to 1 on a miss.
        /// </summary>
        private int mMultiFaktor;

        /// <summary>
        /// True when the round ended because 30 shots were used, false when the pyramid was cleared
        /// first.
        /// </summary>
        private bool IsGameOver;

        /// <summary>
        /// Blocks whose removal is scheduled but not yet complete. AddShot skips them so two shots
        /// cannot claim the same block, and the end of the game waits until this set is empty.
        /// </summary>
        private HashSet<PyramidControl> mRemoving = new HashSet<PyramidControl>();
        
        private ShotAnalyzer.BLL.LanguageProvider langProvider;
       
        /// <summary>
        /// Constructor
        /// </summary>
        public PyramidGameControl()
        {
            // Must run first, because the named XAML elements (HighScoreBtn, GameGrid, Digi and
            // others) are used right after.
            InitializeComponent();
            
            mRand = new Random();
            mMultiFaktor = 1;

            SetLanguage();
            // Loads the stored high scores once, so RemoveControl and InitHighScoreContent work on
            // the loaded config list.
            BLL.ProviderFactory.Instance.PyramidGameProvider.LoadHighScore();
            GameGrid.SetValue(Canvas.ZIndexProperty, 100);
        }

        /// <summary>
        /// Set Language
        /// </summary>
        private void SetLanguage()
        {
            this.langProvider = BLL.ProviderFactory.Instance.LanguageProvider;
            // The button caption comes from the language provider by key.
            this.HighScoreBtn.Content = langProvider.GetText("Text210");
        }

        /// <summary>
        /// Flag true wenn neuer Schuss angenommen wird
        /// </summary>
        private bool CanShotReceive { get; set; }

        /// <summary>
        /// Initialisierung der Scheiben
        /// </summary>
        private void InitControl(bool isstop = false)
        {
            #region Aktuellen Ablauf unterbrechen
            // Stops the background workers before clearing, so no queued Dispatcher.Invoke from an
            // old run adds blocks or shots after ReInit.
            if (mThread != null)
            {
                mTestThreadStop = true;
                mThread.Abort();
                mThread = null;
            }

            #region Testablauf unterbrechen falls Aktiv
            if (mTestThread != null)
            {
                mTestThread.Abort();
                mTestThread = null;
            }
            #endregion
            #region Schuss Wiederholung unterbrechen falls Aktiv
            if (mPlayThread != null)
            {
                mPlayThread.Abort();
                mPlayThread = null;
            }
            #endregion
            #endregion

            // Clears the simulator and the canvas. With isstop the control is left empty, which is
            // the path Stop takes.
            ReInit();
           
            if (isstop)
                return;
          
            // Builds the new pyramid and starts the row-by-row build.
            InitQuater();
        }

        /// <summary>
        /// Zeichne Pyramide
        /// </summary>
        private void InitQuater()
        {
            #region Variabeln Initialisieren
            // Score and multiplier start over each round, and the display shows "0.0".
            this.mScore = 0;
            this.mMultiFaktor = 1;
            Digi.Content = string.Format("{0:0.0}", this.mScore);
            #endregion
                       
            // Rounding to one decimal keeps the labels comparable with the rounded shot values in
            // AddShot.
            this.MinValue = Math.Round(this.MinValue, 1);
            #region Letzte Zeile ermitteln
            // The top label is MinValue + 0.4, capped at 10.9. For example, MinValue 9.8 gives
            // 10.2, while 10.7 would give 11.1 and is capped to 10.9.
            double finallastrowdigit = this.MinValue + 0.4;
            if (finallastrowdigit > 10.9)
                finallastrowdigit = 10.9;
            #endregion

            #region Anzahl der Zeilen ermitteln
            // Row count is span / 0.1 + 1, capped at 5. For 9.8..10.2 this is 4 + 1 = 5 rows,
            // giving 5+4+3+2+1 = 15 blocks; for 10.7..10.9 it is 3 rows and 6 blocks.
            int artNumber = (int)Math.Round((Math.Round(finallastrowdigit, 1) - Math.Round(this.MinValue, 1)) / 0.1, 0) + 1;
            if (artNumber > 5)
                artNumber = 5;
            #endregion

            #region Weite der Scheiben ermitteln
            // Uses the smaller of height/rows and width/rows, truncated, and a block is half of
            // that. For example, 600x1000 with 5 rows gives 120 vs 200, so 120, and blocks are 60
            // wide. With no layout yet (Actual sizes 0) every block gets size 0.
            double ph = (int)(this.ActualHeight / (double)artNumber);
            double pc1 = (int)(this.ActualWidth / (double)artNumber);
            if (ph < pc1)
                pc1 = ph;
            #endregion


            this.mControlWidth = (pc1 / 2);
            

            this.mList = new List<PyramidControl>();
            this.mShots = new List<ShotControl>();

            
            #region Zeichnen der Scheiben
            // Each row has artNumber blocks and the next row one fewer, so the first row built is
            // the widest.
            if (this.IsRevert)
            {
                // Steps by 0.1 in doubles between the rounded bounds; labels are formatted with
                // one decimal.
                for (double i = Math.Round(finallastrowdigit, 1); i >= Math.Round(this.MinValue, 1); i -= 0.1)
                {
                    // Centres the row on the block widths alone. Blocks after the first are spaced
                    // 1.1 widths apart, so with width 60 the offsets are 0, 66 and 132 from left.
                    double left = (this.ActualWidth - (mControlWidth * artNumber)) / 2;
                    for (int j = 0; j < artNumber; j++)
                    {
                        PyramidControl pc = new PyramidControl();
                        pc.ShotValue.Content = string.Format("{0:0.0}", i);
                        pc.Height = mControlWidth;
                        pc.Width = mControlWidth;
                        // Font size is a quarter of the block width, but never below 6.
                        pc.ShotValue.FontSize = (pc.Width * 0.25) < 6 ? 6 : (pc.Width * 0.25);
                        pc.SetValue(Canvas.LeftProperty, ((mControlWidth + (j == 0 ? 0 : (pc.Width * 0.1))) * j) + left);
                        // Holds the row's block count; DoWork uses a change of RowNumber to split
                        // rows.
                        pc.RowNumber = artNumber;

                        mList.Add(pc);
                    }
                    artNumber--;
                }
            }
            else
            {
                // Ascending variant: MinValue gets the most blocks, and each higher value gets one
                // fewer.
                for (double i = Math.Round(this.MinValue, 1); i <= Math.Round(finallastrowdigit, 1); i += 0.1)
                {
                    double left = (this.ActualWidth - (mControlWidth * artNumber)) / 2;
                    for (int j = 0; j < artNumber; j++)
                    {
                        PyramidControl pc = new PyramidControl();
                        pc.ShotValue.Content = string.Format("{0:0.0}", i);
                        pc.Height = mControlWidth;
                        pc.Width = mControlWidth;
                        pc.ShotValue.FontSize = (pc.Width * 0.25) < 6 ? 6 : (pc.Width * 0.25);
                        pc.SetValue(Canvas.LeftProperty, ((mControlWidth + (j == 0 ? 0 : (pc.Width * 0.1))) * j) + left);
                        pc.RowNumber = artNumber;

                        mList.Add(pc);
                    }
                    artNumber--;
                }
            }
            #endregion


            #region Setze Sichtbarkeit der Label
            // The last-shot value and the multiplier stay hidden until the first shot arrives.
            this.ShotValue.Visibility = System.Windows.Visibility.Hidden;
            this.MultiFaktor.Visibility = System.Windows.Visibility.Collapsed;
            this.MultiFaktor.UpdateLayout();
            #endregion
           
            // Builds 30 shot icons. Icons 5, 15 and 25 get a 10-unit right margin, so the row
            // shows visual gaps after them.
            this.mDiabolos = new List<Image>();
            // Pending removals from the previous round must not block matching in the new one.
            this.mRemoving.Clear();

            this.DisplayShots.Children.Clear();
            for (int i = 1; i <= 30; i++)
            {
                Image diabolo = new Image();
                diabolo.Width = 16;
                diabolo.Height = 16;
                
                // Pack URI into the ShotAnalyzer assembly's resources.
                var urisrc = new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Diabolo.ico");
                BitmapImage bisrc = new BitmapImage(urisrc);
                diabolo.Source = bisrc;

                if ((i % 5) == 0 && (i % 10) != 0)
                    diabolo.Margin = new System.Windows.Thickness(0, 5, 10, 0);
                else
                    diabolo.Margin = new System.Windows.Thickness(0, 5, 0, 0); 

                // Inserting at Count appends, which keeps DisplayShots in the same order as
                // mDiabolos.
                this.DisplayShots.Children.Insert(this.DisplayShots.Children.Count, diabolo);
                this.mDiabolos.Add(diabolo);
            }

            
            // Shots are ignored until DoWork has placed every row and calls StartShotReceive.
            this.CanShotReceive = false;
            
            #region Hintergrundberechnugen
            // DoWork gets mList itself and copies it before iterating.
            ParameterizedThreadStart ts = new ParameterizedThreadStart(this.DoWork);
            this.mThread = new Thread(ts);
            this.mThread.Start(this.mList);
            #endregion


        }

        /// <summary>
        /// Stop Animation for Simulator
        /// </summary>
        public void StopAnimation()
        {
            // Pauses the physics simulator attached to GameContent, if one exists.
            var ctx = PhysicsContext.FindContext(this.GameContent);
            
            if (ctx.Simulator != null)
                ctx.Simulator.Stop();
        }

        /// <summary>
        /// Start Animation for Simulator
        /// </summary>
        public void StartAnimation()
        {
            // Resumes the simulator attached to GameContent, if one exists.
            var ctx = PhysicsContext.FindContext(this.GameContent);
           
            if (ctx.Simulator != null)
                ctx.Simulator.Start();
        }

        /// <summary>
        /// Ausgabe des Fertig Textes
        /// </summary>
        public void GameFinish()
        {
            // Once the banner is shown, no further shot is accepted.
            this.CanShotReceive = false;

            FinishGame fg = new FinishGame();
            fg.Height = this.mControlWidth;

            // The game-over banner is five block widths wide and the finish banner four; both
            // texts come from language keys.
            if (this.IsGameOver)
            {
                fg.lblText.Content = this.langProvider.GetText("Text215");
                fg.Width = this.mControlWidth * 5;
            }
            else
            {
                fg.lblText.Content = this.langProvider.GetText("Text212");
                fg.Width = this.mControlWidth * 4;
            }
            
            // Centres the banner horizontally. For example, width 1000 with blocks of 60 gives a
            // 300-wide game-over banner at left 350.
            double left = (this.ActualWidth / 2) - (fg.Width / 2);

            fg.SetValue(Canvas.LeftProperty, left);

            // ReInit removes FinishGame elements, so the banner disappears at the next round.
            this.GameContent.Children.Add(fg);
        }

        /// <summary>
        /// Start New Round
        /// </summary>
        public void StartNewGame()
        {
            // Hides the high-score panel, then runs the full stop-clear-build sequence.
            this.HighScoreContent.Visibility = System.Windows.Visibility.Collapsed;
            InitControl();
        }

        /// <summary>
        /// Animation starten und ausführen
        /// </summary>
        /// <param name="pc"></param>
        private void StartRemoveAnimation(PyramidControl pc)
        {
            // A timer waits the configured Delay in seconds before the block starts to animate.
            this.mRemoving.Add(pc);
            // pc is already in mRemoving at this point, so shots arriving during the delay cannot
            // choose it again.
            DispatcherTimer timer = new DispatcherTimer();
            // Delay is in seconds and is truncated to whole milliseconds; for example, 1.5 becomes
            // 1500 ms.
            timer.Interval = TimeSpan.FromMilliseconds((int)(BLL.ProviderFactory.Instance.PyramidGameProvider.ActualConfig.Delay * 1000));
            timer.Tick += (s, e) =>
            {
                // Stopping at the first tick makes the timer fire once.
                timer.Stop();
                // If the block is gone (for example cleared by ReInit for a new round), nothing
                // animates; InitQuater later clears it from mRemoving.
                if (!this.GameContent.Children.Contains(pc))
                    return;
                // The completion handler is attached only when the animation starts; it leads to
                // RemoveControl.
                pc.AnimationCompletedEvent += new AnimationCompleted(pc_AnimationCompletedEvent );
                pc.Animation.Begin();
            };
            timer.Start();
        }
              
        void pc_AnimationCompletedEvent(object sender, EventArgs e)
        {
            // Only PyramidControl instances subscribe, so the cast matches the sender.
            RemoveControl((PyramidControl)sender);
        }

        /// <summary>
        /// Schuss verarbeiten
        /// </summary>
        /// <param name="et"></param>
        public void AddShot(ElementTrace et)
        {
            // Ignored while rows are still being built, after the round ended, and once 30 shots
            // are recorded.
            if (!this.CanShotReceive || this.mShots.Count >= 30)
                return;
                            
            #region Workaround fehlerhafte Schusserkennung
            // A result of -1 marks a trace to skip; Button_Click_1 filters these out too.
            if (et.Result == -1)
                return;
            #endregion

            // Nothing to hit before a pyramid exists or after it is cleared.
            if (this.mList == null || this.mList.Count == 0)
                return;

            List<PyramidControl> searchlist;
            

            // Prefers the device's own result; otherwise the value is computed from position,
            // target type and calibre.
            double dshotvalue =  et.AnlagenShot != null ? et.AnlagenShot.Result : Utilities.Calc.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), this.TargetType, this.Kaliber);
            this.ShotValue.Content = string.Format("{0:0.0}", dshotvalue);
            this.ShotValue.Visibility = System.Windows.Visibility.Visible;
            this.MultiFaktor.Visibility = System.Windows.Visibility.Collapsed;
            this.MultiFaktor.UpdateLayout();
            
            #region Behandlung der angezeigten Schusswerte
            // Shots below MinValue always count as misses.
            if (dshotvalue >= this.MinValue)
            {
                // An exact hit compares each parsed label with the shot rounded to one decimal,
                // skipping pending blocks. For example, 10.26 rounds to 10.3 and matches blocks
                // labelled "10.3".
                searchlist = (from n in this.mList where Calc.ConvertToDouble(n.ShotValue.Content.ToString()) == Math.Round(dshotvalue, 1) && !this.mRemoving.Contains(n) select n).ToList();

                if (searchlist.Count > 0)
                {
                    // Next(1, Count) yields a value from 1 to Count-1 (1 when Count is 1), and rnd
                    // - 1 turns it into a list index.
                    int rnd = mRand.Next(1, searchlist.Count);
                  
                    this.StartRemoveAnimation(searchlist[rnd - 1]);
                    // Shows the multiplier before AddToScore raises it, so it is the factor this
                    // shot earned.
                    this.MultiFaktor.Content = string.Format("x {0}", this.mMultiFaktor);
                    // Scores the real shot value, not the block label.
                    this.AddToScore(dshotvalue);
                    this.MultiFaktor.Visibility = System.Windows.Visibility.Visible;
                   
                    var uridis = new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloGreen.ico");
                    BitmapImage bisrc = new BitmapImage(uridis);
                    // The first check keeps mShots.Count below 30, so this indexes one of the 30
                    // icons and marks this shot as a hit.
                    this.mDiabolos[this.mShots.Count].Source = bisrc;
                }
                else
                {
                    // With no exact match, walks down in 0.1 steps from the shot value to MinValue
                    // and takes the first label still present. For example, 10.64 tries 10.6, 10.5
                    // and so on; a shot above the top label also walks down to it.
                    bool isfind = false;

                    for (double i = dshotvalue; i >= this.MinValue; i -= 0.1)
                    {
                        searchlist = (from n in this.mList where Calc.ConvertToDouble(n.ShotValue.Content.ToString()) == Math.Round(i, 1) && !this.mRemoving.Contains(n) select n).ToList();
                        if (searchlist.Count > 0)
                        {
                            int rnd = mRand.Next(1, searchlist.Count);

                            this.StartRemoveAnimation(searchlist[rnd - 1]);
                            this.MultiFaktor.Content = string.Format("x {0}", this.mMultiFaktor);
                            // A fallback hit still scores the full shot value with the current
                            // multiplier.
                            this.AddToScore(dshotvalue);
                            this.MultiFaktor.Visibility = System.Windows.Visibility.Visible;
                                                       
                            isfind = true;

                            var uridis = new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloGreen.ico");
                            BitmapImage bisrc = new BitmapImage(uridis);
                            this.mDiabolos[this.mShots.Count].Source = bisrc;
                            break;
                        }
                    }

                    // No block at or below the value remains, so the streak breaks and the icon
                    // turns red.
                    if (isfind == false)
                    {
                        this.mMultiFaktor = 1;
                     
                        var uridis = new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloRed.ico");
                        BitmapImage bisrc = new BitmapImage(uridis);
                        this.mDiabolos[this.mShots.Count].Source = bisrc;
                    }
                }
            }
            else
            {
                // Below MinValue: the multiplier resets, the icon turns red, and no block is
                // touched.
                this.mMultiFaktor = 1;
                var uridis = new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloRed.ico");
                BitmapImage bisrc = new BitmapImage(uridis);
                this.mDiabolos[this.mShots.Count].Source = bisrc;
            } 
            #endregion
 
            #region Schx zeichen
            // The marker is only stored here; DoPlay puts markers on the canvas after the round.
            ShotControl sc = new ShotControl();
            sc.Width = this.mControlWidth;
            sc.Height = this.mControlWidth;

            // Random x position across the parent's width, shifted left by one block width, so it
            // can be negative.
            double width = (double)this.Parent.GetValue(FrameworkElement.ActualWidthProperty);
            int l = mRand.Next((int)width);
            sc.SetValue(Canvas.LeftProperty, (double)(l - this.mControlWidth));
            // Shot numbers are 1-based.
            sc.Treffer.StartShotNumber = this.mShots.Count + 1;
            sc.Shot = et;

            this.mShots.Add(sc);
            // The 30th shot ends the game here only when no removal is pending; otherwise
            // RemoveControl ends it once the last pending block is gone.
            if (this.mShots.Count >= 30 && this.mRemoving.Count == 0)
            {
                this.IsGameOver = true;
                this.GameFinish();
            }
            #endregion
        }

        /// <summary>
        /// Entferne Control aus dem Simulator, aus dem Canvas, prüfe ob Spiel beendet
        /// </summary>
        /// <param name="pc"></param>
        private void RemoveControl(PyramidControl pc)
        {
            #region Entferne Control aus Physic-Simulator
            // Removes only the simulator entity whose element is pc; the backward loop stops at
            // the first match.
            var ctx = PhysicsContext.FindContext(this.GameContent);
            for (int i = ctx.Simulator.Entities.Count - 1; i >= 0; i--)
            {
                if (ctx.Simulator.Entities[i].Element.GetType() == typeof(PyramidControl) && pc == ctx.Simulator.Entities[i].Element)
                {
                    ctx.Simulator.RemoveEntity(ctx.Simulator.Entities[i]);
                    break;
                }
            }
            #endregion

            #region Entferne Control aus Canvas
            // Same search on the canvas, so the block leaves the display as well.
            for (int i = this.GameContent.Children.Count - 1; i >= 0; i--)
            {
                var element = this.GameContent.Children[i];
                if (element.GetType() == typeof(PyramidControl) && pc == element)
                {
                    this.GameContent.Children.RemoveAt(i);
                    this.GameContent.UpdateLayout();
                    break;
                }
            }
            #endregion

            // Dropping pc from both collections lets the end-of-game checks below see the current
            // counts.
            this.mList.Remove(pc);
            this.mRemoving.Remove(pc);

            #region Prüfe auf Spielende
            // Ends when the pyramid is empty, or when 30 shots are used and nothing is pending. A
            // pyramid cleared while 30 shots are already recorded counts as game over, so no
            // high-score entry or replay happens.
            if (this.mList.Count == 0 || (this.mShots.Count >= 30 && this.mRemoving.Count == 0))
            {
                this.IsGameOver = this.mShots.Count >= 30 ? true : false;

                // Stops the animation of the block that triggered the end.
                pc.Animation.Stop();
                this.CanShotReceive = false;

                if (this.IsGameOver)
                {
                    this.GameFinish();
                }
                else
                {
                 
                    // High scores are grouped by MinValue and IsRevert; a missing group is created
                    // and added to the config list.
                    var sumScore = BLL.ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList.Where(n => n.MinValue == this.MinValue && n.IsRevert == this.IsRevert).FirstOrDefault();
                
                    //neuer Eintrag falls nicht vorher gefunden
                    if (sumScore == null)
                    {
                        sumScore = new PyramidGameHighScore(); 
                        sumScore.MinValue = this.MinValue;
                        sumScore.IsRevert = this.IsRevert;
                        BLL.ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList.Add(sumScore);
                    }
                    
                    //Min Wert der hoch Score liste ermitteln
                    double lastscore = sumScore.Shooter.Count > 0 ? sumScore.Shooter.Min(n => n.Score) : 0;
                    //Max Wert der hoch Score liste ermitteln
                    double firstscore = sumScore.Shooter.Count > 0 ? sumScore.Shooter.Max(n => n.Score) : 0;

                    //Anzahl der Schützen in der liste mindestens 10
                    bool higherscorecount = sumScore.Shooter.Count >= 10 ? true : false;

                    //wenn Mehr Punkte als der letzte HighScore oder noch nicht 10 Personen voliste oder sehr gute Serie
                    if (this.mScore > lastscore || higherscorecount == false || this.mShots.Count == 30)
                    {
                        //wenn 10 oder mehr Einträge vorhanden dann die letzten rausnehmen
                        if (sumScore.Shooter.Count >= 10)
                        {
                            // Keeps the 9 best scores, so adding the new entry brings the list
                            // back to 10. For example, 10 stored entries plus a new one leaves the
                            // 9 best old ones and the new one.
                            var newlist = sumScore.Shooter.OrderByDescending(n => n.Score).Take(9).ToList();

                            sumScore.Shooter.Clear();
                            foreach (PyramidGameHighScoreShooter pghss in newlist)
                                sumScore.Shooter.Add(pghss);
                        }
                        
                        //neuer Schütze
                        PyramidGameHighScoreShooter shooter = new PyramidGameHighScoreShooter();
                        // The name is "Nachname, Vorname", or Vorname alone when Nachname is
                        // empty; with no selected shooter, Name keeps its default.
                        var actualshooter = BLL.ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected == true).FirstOrDefault();
                        if (actualshooter != null)
                        {
                            if (string.IsNullOrEmpty(actualshooter.Nachname))
                                shooter.Name = actualshooter.Vorname;
                            else
                                shooter.Name = actualshooter.Nachname + ", " + actualshooter.Vorname;
                        }
                        
                        shooter.Score = this.mScore;
                        shooter.ShotCount = this.mShots.Count;
                        sumScore.Shooter.Add(shooter);

                        // Persists the list right after the change.
                        BLL.ProviderFactory.Instance.PyramidGameProvider.SaveHighScore();
                    }
                    
                    //übriggebliebene Whitespots entfernen
                    if (this.mShots.Count < this.mDiabolos.Count)
                    {
                        // Removes the icons for unused shots from the end of DisplayShots. For
                        // example, 18 shots removes children 29 down to 18, which is 12 icons.
                        for (int i = this.mDiabolos.Count - 1; i >= this.mShots.Count; i--)
                            this.DisplayShots.Children.RemoveAt(i);
                    }
                    //das Ganze Spiel noch einmal anzeigen
                    this.ReInit();
                    // ReInit has just cleared the canvas; DoPlay gets mShots and re-adds each
                    // marker, then shows the finish banner.
                    ParameterizedThreadStart ts = new ParameterizedThreadStart(this.DoPlay);
                    this.mPlayThread = new Thread(ts);
                    mPlayThread.Start(this.mShots);
                }
            }
            #endregion
        }

        /// <summary>
        /// Hinzufügen von einzelnen Elementen der einer Reihe
        /// Wird IN einen Background Thread ausgeführt
        /// </summary>
        /// <param name="pc"></param>
        private void AddControl(List<PyramidControl> pc)
        {
            // Called through Dispatcher.Invoke from DoWork, so the canvas is changed on the UI
            // thread; all blocks of one row are added in a single call.
            foreach (PyramidControl c in pc)
                this.GameContent.Children.Add(c);
        }

        /// <summary>
        /// Hinzufügen der Schuss-Markierung des Scheibenbildes
        /// Wird als Background Thread ausgeführt
        /// </summary>
        /// <param name="sc"></param>
        private void AddShotControl(ShotControl sc)
        {
            // Called through Dispatcher.Invoke from DoPlay, once per marker.
            this.GameContent.Children.Add(sc);
        }

        /// <summary>
        /// Prozess Canvas in Background starten (Thread)
        /// </summary>
        /// <param name="param"></param>
        private void DoWork(object param)
        {
            // Works on a copy, so changes to mList on the UI thread do not disturb this
            // enumeration.
            var inputList = ((List<PyramidControl>)param).Select(n => n).ToList();

            // Short pause before the first row appears.
            System.Threading.Thread.Sleep(500);

            List<PyramidControl> controList = new List<PyramidControl>();

            foreach (var c in inputList)
            {
            
                // A change of RowNumber closes a row: the row is added on the UI thread and the
                // worker waits 800 ms. With 5 rows the last row appears about 500 + 4×800 = 3700
                // ms after the start.
                if (controList.LastOrDefault() != null && controList.Last().RowNumber != c.RowNumber)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<List<PyramidControl>>(AddControl), controList);
                    System.Threading.Thread.Sleep(800);
                    controList = new List<PyramidControl>();
                }

                controList.Add(c);
            }

            // The final row is left over after the loop and is added here.
            if (controList.Count > 0)
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<List<PyramidControl>>(AddControl), controList);
                
            // Shots are accepted only after every row is on the canvas.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartShotReceive));
        }

        /// <summary>
        /// Flag setzen ob ein schuss angenommen werden kann
        /// </summary>
        private void StartShotReceive()
        {
            // Runs on the UI thread through Dispatcher.Invoke from DoWork or DoTestWork.
            CanShotReceive = true;
        }

        /// <summary>
        /// Prozess um Schüsse während und nach Spiel zu Wiederholen
        /// </summary>
        /// <param name="param"></param>
        private void DoPlay(object param)
        {
            
            // Works on mShots itself and adds one marker every 500 ms; 20 shots take about 10 s
            // before GameFinish runs.
            List<ShotControl> inputList = (List<ShotControl>)param;

            for (int i = 0; i < inputList.Count; i++)
            {
                System.Threading.Thread.Sleep(500);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<ShotControl>(AddShotControl), inputList[i]);
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(this.GameFinish));
        }

        private void DoTestWork(object param)
        {
            // Replays stored traces through AddShot every 3 s, and enables shot reception straight
            // away.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartShotReceive));

            List<ElementTrace> inputList = (List<ElementTrace>)param;

            for (int i = 0; i < inputList.Count; i++)
            {
                // Checking before and after each Invoke lets InitControl end the replay between
                // shots.
                if (this.mTestThreadStop)
                    return;
                
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<ElementTrace>(AddShot), inputList[i]);

                if (this.mTestThreadStop)
                    return;

                System.Threading.Thread.Sleep(3000);
            }
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        
        /// <summary>
        /// Score errechnen
        /// </summary>
        /// <param name="result"></param>
        private void AddToScore(double result)
        {
            // Each hit adds value × multiplier. For example, 10.0 then 9.9 gives 10.0×1 + 9.9×2 =
            // 29.8, and the multiplier then stands at 3.
            this.mScore += (result  * this.mMultiFaktor);
            
            this.Digi.Content = string.Format("{0:0.0}", this.mScore);
            // Raised after scoring, so the next hit counts one step more.
            this.mMultiFaktor++;
        }

        /// <summary>
        /// Löschen von eventuell vorhandenen Einbauten
        /// </summary>
        private void ReInit()
        {
            #region Entferne alle Objekter aus Simulator
           
            // Removes blocks, markers and banners from the simulator, iterating backwards so
            // indexes stay valid; other entities stay. Update applies the removals.
            var ctx = PhysicsContext.FindContext(this.GameContent);
                 if (ctx.Simulator != null)
                 {
                     for (int i = ctx.Simulator.Entities.Count - 1; i > -1; i--)
                     {
                         if (ctx.Simulator.Entities[i].Element.GetType() == typeof(PyramidControl) || ctx.Simulator.Entities[i].Element.GetType() == typeof(ShotControl) || ctx.Simulator.Entities[i].Element.GetType() == typeof(FinishGame))
                         {
                             ctx.Simulator.RemoveEntity(ctx.Simulator.Entities[i]);
                         }
                     }
                     ctx.Simulator.Update();
                 }
            #endregion

            #region Entferne alle Objekte aus Canvas
                // The same cleanup on the canvas, again backwards because items are removed during
                // the loop.
                for (int i = this.GameContent.Children.Count - 1; i > -1; i--)
                {
                    var element = this.GameContent.Children[i];
                    if (element.GetType() == typeof(PyramidControl) || element.GetType() == typeof(FinishGame) || element.GetType() == typeof(ShotControl))
                    {
                        this.GameContent.Children.RemoveAt(i);
                        this.GameContent.UpdateLayout();
                    }
                }
            #endregion
                 
            // Restarts a simulator that was stopped, for example by StopAnimation.
            if (ctx.Simulator != null && !ctx.Simulator.IsRunning)
                ctx.Simulator.Start();
        }

        /// <summary>
        /// Test Schuss Ablauf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // A test run needs the shot source to hold recorded shots.
            if (BLL.ProviderFactory.Instance.ShotSourceProvider.Shots == null)
                return;

            #region TrainingResults nach Schüssen füllen im Teiler Input
            List<ElementTrace> inputList = new List<ElementTrace>();
            // For each recorded shot key, takes the first trace whose result is not -1 and stamps
            // the key into ShotIndex. Keys where every trace is -1 are skipped.
            var traininglist = BLL.ProviderFactory.Instance.ShotSourceProvider.Shots.Select(n => n).ToList();
            foreach (var tr in traininglist)
            {
                ElementTrace et = tr.Value.Where(n => n.Result != -1).FirstOrDefault();
                if (et != null)
                {
                    et.ShotIndex = tr.Key;
                    inputList.Add(et);
                }
            }
            #endregion

            // Reception stays off until DoTestWork enables it, and clearing the stop flag lets the
            // replay loop run.
            this.CanShotReceive = false;
            this.mTestThreadStop = false;

            #region Hintergrundberechnugen
            ParameterizedThreadStart ts = new ParameterizedThreadStart(this.DoTestWork);
            this.mTestThread = new Thread(ts);
            this.mTestThread.Start(inputList);
            #endregion
        }

        /// <summary>
        /// Recalc Elements with new size
        /// </summary>
        /// <param name="newX"></param>
        /// <param name="newY"></param>
        private void ReSize(double newX, double newY)
        {
            // Rebuilds everything for a new size. It stops the simulator, removes every entity,
            // takes game elements off the canvas and replaces the border rectangles.
            var ctx = PhysicsContext.FindContext(this.GameContent);
           
            if (ctx != null && ctx.Simulator != null)
            {
                ctx.Simulator.Stop();

                #region Remove new added Objects
                // Removes all simulator entities, including the border bodies, which is why they
                // are rebuilt below.
                for (int i = ctx.Simulator.Entities.Count - 1; i >= 0; i--)
                    ctx.Simulator.RemoveEntity(ctx.Simulator.Entities[i]);
               
                List<FrameworkElement> fwe = new List<FrameworkElement>();

                for (int i = this.GameContent.Children.Count - 1; i >= 0; i--)
                {
                    var element = this.GameContent.Children[i];
                    if (element.GetType() == typeof(PyramidControl) || element.GetType() == typeof(FinishGame) || element.GetType() == typeof(ShotControl))
                    {
                        fwe.Add((FrameworkElement)element);
                        this.GameContent.Children.RemoveAt(i);
                    }
                }
                this.GameContent.UpdateLayout();

                // Every Rectangle in GameMainGrid is removed before four new ones are added.
                for (int i = this.GameMainGrid.Children.Count - 1; i >= 0; i--)
                {
                    var element = this.GameMainGrid.Children[i];
                    if (element.GetType() == typeof(Rectangle))
                        this.GameMainGrid.Children.RemoveAt(i);
                }
                this.GameMainGrid.UpdateLayout();

                #region Draw Outline
                // Four static physics bodies: grid row 0 across three columns, row 2 across three
                // columns, and row 1 in columns 0 and 2.
                Rectangle rectO = new Rectangle();
                rectO.Fill = Brushes.Black;
                rectO.SetValue(Grid.RowProperty, 0);
                rectO.SetValue(Grid.ColumnSpanProperty, 3);
                BehaviorCollection behaviors_O = Interaction.GetBehaviors(rectO);
                behaviors_O.Add(
                    new BodyBehavior()
                    {
                        IsStatic = true
                    }
                );
                GameMainGrid.Children.Add(rectO);

                rectO = new Rectangle();
                rectO.Fill = Brushes.Black;
                rectO.SetValue(Grid.RowProperty, 2);
                rectO.SetValue(Grid.ColumnSpanProperty, 3);
                behaviors_O = Interaction.GetBehaviors(rectO);
                behaviors_O.Add(
                    new BodyBehavior()
                    {
                        IsStatic = true
                    }
                );
                GameMainGrid.Children.Add(rectO);

                rectO = new Rectangle();
                rectO.Fill = Brushes.Black;
                rectO.SetValue(Grid.RowProperty, 1);
                rectO.SetValue(Grid.ColumnProperty, 0);
                behaviors_O = Interaction.GetBehaviors(rectO);
                behaviors_O.Add(
                    new BodyBehavior()
                    {
                        IsStatic = true
                    }
                );
                GameMainGrid.Children.Add(rectO);

                rectO = new Rectangle();
                rectO.Fill = Brushes.Black;
                rectO.SetValue(Grid.RowProperty, 1);
                rectO.SetValue(Grid.ColumnProperty, 2);
                behaviors_O = Interaction.GetBehaviors(rectO);
                behaviors_O.Add(
                    new BodyBehavior()
                    {
                        IsStatic = true
                    }
                );
                GameMainGrid.Children.Add(rectO);
                #endregion

                #endregion

                #region ReCalc Pyramidenhöhe|Spalten
                this.MinValue = Math.Round(this.MinValue, 1);

                // Uses MinValue + 0.5 with no 10.9 cap: 0.5 / 0.1 + 1 = 6 rows, which the cap
                // brings down to 5.
                double finallastrowdigit = this.MinValue + 0.5;

                int artNumber = (int)Math.Round((Math.Round(finallastrowdigit, 1) - Math.Round(this.MinValue, 1)) / 0.1, 0) + 1;
                if (artNumber > 5)
                    artNumber = 5;
                #endregion

                #region ReCalc der Scheiben
                // Same sizing rule as InitQuater: the smaller of height/rows and width/rows,
                // halved.
                double pc = (int)(this.ActualHeight / (double)artNumber);
                double pc1 = (int)(this.ActualWidth / (double)artNumber);
                if (pc < pc1)
                    pc1 = pc;
                #endregion

                #region ReCalc of Pyramid and ShotControls
                mControlWidth = (pc1 / 2);

                this.mList = new List<PyramidControl>();
                this.mShots = new List<ShotControl>();
                #endregion

                ctx.Simulator.Start();
                #region ReCreate all Objects; ReSized
                // fwe was filled from the end of Children, so it is in reverse canvas order. New
                // blocks keep their label and RowNumber, and their left position is scaled by
                // newX.
                for (int i = 0; i < fwe.Count; i++)
                {
                    if (fwe[i].GetType() == typeof(PyramidControl))
                    {
                        PyramidControl p = (PyramidControl)fwe[i];
                        PyramidControl p1 = new PyramidControl();
                        p1.ShotValue.Content = p.ShotValue.Content;
                        p1.Height = this.mControlWidth;
                        p1.Width = this.mControlWidth;
                        p1.RowNumber = p.RowNumber;
                        // For example, left 100 with newX 1.2 becomes 120.
                        p1.SetValue(Canvas.LeftProperty, ((double)p.GetValue(Canvas.LeftProperty)) * newX);
                        p1.ShotValue.FontSize = (p1.Width * 0.25) < 6 ? 6 : (p1.Width * 0.25);
                        this.mList.Add(p1);
                    }
                   
                    if (fwe[i].GetType() == typeof(ShotControl))
                    {
                        ShotControl sc = (ShotControl)fwe[i];
                        ShotControl sc1 = new ShotControl();
                        // Markers are rebuilt into mShots only, like in AddShot.
                        sc1.Shot = sc.Shot;
                        sc1.Width = this.mControlWidth;
                        sc1.Height = this.mControlWidth;
                        sc1.SetValue(Canvas.LeftProperty, ((double)sc.GetValue(Canvas.LeftProperty)) * newX);
                        sc1.Shot.ShotIndex = sc.Shot.ShotIndex;
                        this.mShots.Add(sc1);
                    }

                    // The banner copy is sized as in GameFinish but uses fixed English text
                    // instead of language keys.
                    if (fwe[i].GetType() == typeof(FinishGame))
                    {
                        FinishGame fg = (FinishGame)fwe[i];
                        FinishGame fg1 = new FinishGame();
                        fg1.Height = this.mControlWidth;
                        fg1.SetValue(Canvas.LeftProperty, ((double)fg.GetValue(Canvas.LeftProperty)) * newX);
                        
                        if (this.IsGameOver)
                        {
                            fg1.lblText.Content = "Game Over";
                            fg1.Width = this.mControlWidth * 5;
                        }
                        else
                        {
                            fg1.lblText.Content = "Finish";
                            fg1.Width = this.mControlWidth * 4;
                        }
                    }
                }
                #endregion
                ParameterizedThreadStart ts = new ParameterizedThreadStart(this.DoWork);
                this.mThread = new Thread(ts);
                // Sorting by RowNumber descending puts the widest row first and keeps each row
                // together for DoWork's splitting.
                this.mThread.Start(this.mList.OrderByDescending(n => n.RowNumber).ToList());
            }
        }

        /// <summary>
        ///  Änderung der Fenstergröße
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //New Size
            Size newsize = e.NewSize;
            // Ratio of new to previous width; for example, 800 to 1000 gives 1.25.
            double newwidth = (newsize.Width * 100) / e.PreviousSize.Width;
            newwidth = newwidth / 100;

            Size newsize1 = e.NewSize;
            // Same ratio for the height.
            double newheight = (newsize1.Height * 100) / e.PreviousSize.Height;
            newheight = newheight / 100;
        }

        /// <summary>
        /// Schalter HighScore anzeigen bzw. Verbergen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HighScoreBtn_Click(object sender, RoutedEventArgs e)
        {
            // The panel is rebuilt each time it opens, so it reflects scores saved since it was
            // last shown.
            if (HighScoreContent.Visibility == Visibility.Collapsed)
            {
                this.InitHighScoreContent();
                HighScoreContent.Visibility = System.Windows.Visibility.Visible;
            }
            else
                HighScoreContent.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Initialisiert Highscore Ausgabe Liste
        /// </summary>
        private void InitHighScoreContent()
        {
            this.HighScoreContent.Children.Clear();
            
            // One entry per high-score group, for example "Min: 09.8 R: 0"; Distinct drops
            // repeats.
            List<string> minvalues = (from n in BLL.ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList
                                      select string.Format("Min: {0:00.0} R: {1:0}", n.MinValue,( n.IsRevert ? 1 : 0))
                                     ).Distinct().ToList();
            
            #region Formatierung
            StackPanel toppanel = new StackPanel();
            toppanel.Margin = new Thickness(0, 0, 0, 5);
            toppanel.Orientation = Orientation.Horizontal;

            Label lastr = new Label();
            lastr.Content = "Min-Wert: ";
            lastr.FontSize = 14;
            lastr.FontWeight = FontWeights.Bold;
            lastr.Foreground = Brushes.White;
            toppanel.Children.Add(lastr);

            this.HighScoreMinValues = new ComboBox();
            this.HighScoreMinValues.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.HighScoreMinValues.FontSize = 14;
            this.HighScoreMinValues.FontWeight = FontWeights.Bold;
            this.HighScoreMinValues.Width = 100;
            this.HighScoreMinValues.SelectionChanged += HighScoreMinValues_SelectionChanged;
            this.HighScoreMinValues.ItemsSource = minvalues;
            toppanel.Children.Add(this.HighScoreMinValues);
            #endregion
            
            this.HighScoreContent.Children.Add(toppanel);

            // Selecting the first entry fires SelectionChanged, which builds the score grid.
            if (minvalues.Count > 0)
                this.HighScoreMinValues.SelectedIndex = 0;   
        }

        /// <summary>
        /// Füllt Highscore Ausgabe Liste je nach Auswahl der ComboBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HighScoreMinValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region Lösche letzte Einträge im Display Bereich
            // Removes the previous score grid, the first Grid child; the header is a StackPanel
            // and stays.
            int count = this.HighScoreContent.Children.Count;
            for (int i = 0; i < count; i++)
            {
                if (this.HighScoreContent.Children[i] is Grid)
                {
                    this.HighScoreContent.Children.RemoveAt(i);
                    break;
                }
            }
            #endregion

            #region Grid Formatierung
            // Reads the values back out of the entry text: the part between "Min:" and "R:",
            // trimmed (for example "09.8"), and the part after "R:" ("0" or "1").
            string selectedItem = this.HighScoreMinValues.SelectedItem.ToString();
            string minValue = selectedItem.Substring(selectedItem.IndexOf("Min:") + 5, selectedItem.IndexOf("R:") - (selectedItem.IndexOf("Min:") + 5)).Trim();
            string isreverseValue = selectedItem.Substring(selectedItem.IndexOf("R:") + 3, selectedItem.Length - (selectedItem.IndexOf("R:") + 3)).Trim();
            
            // Takes the first group with that MinValue and direction and sorts its shooters by
            // score, highest first.
            List<PyramidGameHighScoreShooter> lpghss = (from n in BLL.ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList
                                                        where n.MinValue == Calc.ConvertToDouble(minValue)
                                                        && n.IsRevert == isreverseValue.Equals("1")
                                                        select n).First().Shooter.OrderByDescending(n=> n.Score).ToList();
            
            int rank = 0;

            // Three columns (rank, stretching name, score) over 10 rows, with a rounded background
            // spanning them all.
            Grid grid = new Grid();
            grid.Name = "HighScoreGrid";

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            
            for (int i = 0; i < 10; i++)
                grid.RowDefinitions.Add(new RowDefinition());
            
            Rectangle listrect = new Rectangle();
            listrect.RadiusX = 10;
            listrect.RadiusY = 10;
            listrect.SetValue(Grid.RowSpanProperty, 10);
            listrect.SetValue(Grid.ColumnSpanProperty, 3);

            // Vertical two-stop blue gradient, from top to bottom.
            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.StartPoint = new Point(0.5, 0);
            lgb.EndPoint = new Point(0.5, 1);
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 34, 59, 132),0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(255, 75, 148, 236),1));
            listrect.Fill = lgb;

            grid.Children.Add(listrect);
            #endregion
           
            // One row per shooter; RemoveControl keeps at most 10 entries per group.
            foreach (PyramidGameHighScoreShooter shooter in lpghss)
            {

                Label r = new Label();
                r.Margin = new Thickness(5, 5, 0, 0);
                r.FontSize = 12;
                r.Foreground = Brushes.White;

                r.Name = "Rank" + (rank + 1);

                // Rank shown as two digits with a dot, for example "01.".
                r.Content = string.Format("{0:00}.", (rank + 1));
                r.HorizontalContentAlignment = HorizontalAlignment.Left;
                r.SetValue(Grid.RowProperty, rank);
                r.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(r);

                Label name = new Label();
                name.Margin = new Thickness(0, 5, 0, 0);
                name.FontSize = 12;
                name.Foreground = Brushes.White;

                name.Name = "ShooterName" + (rank + 1);
                
                name.Content = string.Format("{0}", shooter.Name);
                name.HorizontalContentAlignment = HorizontalAlignment.Left;
                name.SetValue(Grid.RowProperty, rank);
                name.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(name);

                Label score = new Label();
                score.Margin = new Thickness(0, 5, 5, 0);
                score.FontSize = 12;
                score.Foreground = Brushes.White;

                score.Name = "HighScore" + (rank + 1);

                score.Content = string.Format("{0:0.0}", shooter.Score);
                score.HorizontalContentAlignment = HorizontalAlignment.Right;
                score.SetValue(Grid.RowProperty, rank);
                score.SetValue(Grid.ColumnProperty, 2);
                grid.Children.Add(score);
                
                rank++;


            }

            // Fills the remaining rows up to 10 with empty names and "0.0".
            if (rank < 10)
            {
                for (int i = rank; i < 10; i++)
                {
                    Label r = new Label();
                    r.Margin = new Thickness(5, 5, 0, 0);
                    r.FontSize = 12;
                    r.Foreground = Brushes.White;

                    r.Name = "Rank" + (rank + 1);

                    r.Content = string.Format("{0:00}.", (rank + 1));
                    r.HorizontalContentAlignment = HorizontalAlignment.Left;
                    r.SetValue(Grid.RowProperty, rank);
                    r.SetValue(Grid.ColumnProperty, 0);
                    grid.Children.Add(r);

                    Label name = new Label();
                    name.Margin = new Thickness(0, 5, 0, 0);
                    name.FontSize = 12;
                    name.Foreground = Brushes.White;

                    name.Name = "ShooterName" + (rank + 1);
                    name.Content = "";
                    name.HorizontalContentAlignment = HorizontalAlignment.Left;
                    name.SetValue(Grid.RowProperty, rank);
                    name.SetValue(Grid.ColumnProperty, 1);
                    grid.Children.Add(name);

                    Label score = new Label();
                    score.Margin = new Thickness(0, 5, 5, 0);
                    score.FontSize = 12;
                    score.Foreground = Brushes.White;

                    score.Name = "HighScore" + (rank + 1);

                    score.Content = "0.0";
                    score.HorizontalContentAlignment = HorizontalAlignment.Right;
                    score.SetValue(Grid.RowProperty, rank);
                    score.SetValue(Grid.ColumnProperty, 2);
                    
                    grid.Children.Add(score);

                    rank++;
                }
            }

            // The new grid is appended below the header panel.
            this.HighScoreContent.Children.Add(grid);
        }

        /// <summary>
        /// Stops intake and clears the board without building a new pyramid.
        /// </summary>
        public void Stop()
        {
            this.CanShotReceive = false;
            this.InitControl(true);
        }
    }
}
