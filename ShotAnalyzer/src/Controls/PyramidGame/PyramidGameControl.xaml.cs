/*
 * Runs a shooting mini-game inside a WPF physics canvas. A pyramid of tiles labelled with shot
 * values, starting at MinValue and rising in 0.1 steps, is dropped row by row, and each incoming
 * shot removes a matching or lower-valued tile and adds to a score with a rising multiplier.
 * StartNewGame goes through InitControl and InitQuater, which build the board and start DoWork on
 * a background thread; DoWork adds the rows through the Dispatcher and only then opens the
 * CanShotReceive gate that AddShot checks. A hit starts a delayed removal animation, and its
 * completion calls RemoveControl, which takes the tile out of the simulator, the canvas and mList.
 * A round ends after 30 shots or when the board is empty; an empty board records a high score for
 * the current MinValue and IsRevert pair and replays the shots on a second background thread.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Expression.Samples.Physics;
using Expression.Samples.Physics.Behaviors;
using ShotAnalyzer.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ShotAnalyzer.Controls.PyramidGame
{
	/// <summary>
	/// Interaktionslogik für PyramidGameControl.xaml
	/// </summary>
	public partial class PyramidGameControl : System.Windows.Controls.UserControl
	{
		#region Vars

		/// <summary>
		/// Set by InitControl before the previous round's threads are ended; DoTestWork reads it
		/// before and after each fed shot and stops once it is true.
		/// </summary>
		private bool mTestThreadStop = false;
		private Thread mThread;
		private Thread mPlayThread;
		private Thread mTestThread;
		private System.Windows.Controls.ComboBox HighScoreMinValues;
		private Random mRand = new Random();
		/// <summary>
		/// Tiles of the current board in build order, widest row first. AddShot matches shots
		/// against it, RemoveControl shrinks it as animations finish, and an empty list ends the
		/// round.
		/// </summary>
		private List<PyramidControl> mList;
		/// <summary>
		/// Tiles already picked by a shot but still waiting out the delay or animating. AddShot
		/// excludes them so that two shots cannot claim the same tile; InitQuater clears the set
		/// for each new board.
		/// </summary>
		private HashSet<PyramidControl> mRemoving = new HashSet<PyramidControl>();
		/// <summary>
		/// One entry per accepted shot. Its Count is also the index of the next icon in mDiabolos,
		/// and the round ends when it reaches 30.
		/// </summary>
		private List<ShotControl> mShots;
		private List<System.Windows.Controls.Image> mDiabolos;
		/// <summary>
		/// Side length of a square tile, also used for shot markers and as the height of the finish
		/// banner.
		/// </summary>
		private double mControlWidth;
		private double mScore = 0;
		/// <summary>
		/// Factor for the next hit: AddToScore raises it by one after each hit, and any miss resets
		/// it to 1.
		/// </summary>
		private int mMultiFaktor = 1;
		public Target TargetType { get; set; }
		public Kaliber Kaliber { get; set; }
		public double MinValue { get; set; }
		public bool IsRevert { get; set; }
		private bool IsGameOver = false;
		/// <summary>
		/// Gate for AddShot: false while rows are still dropping and after the round ends; it is
		/// reopened on the UI thread through StartShotReceive.
		/// </summary>
		private bool CanShotReceive { get; set; }
		private LanguageProvider langProvider = null;

		#endregion Vars

		#region Methoden

		public PyramidGameControl()
		{
			InitializeComponent();
			SetLanguage();

			// Loads the stored high scores, so HighScoreList is filled before a round can finish
			// or the list can be shown.
			ProviderFactory.Instance.PyramidGameProvider.LoadHighScore();

			// Raises GameGrid above its siblings with ZIndex 100.
			GameGrid.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 100);
		}

		private void SetLanguage()
		{
			langProvider = ProviderFactory.Instance.LanguageProvider;

			HighScoreBtn.Content = langProvider.GetText("Text210");
		}

		/// <summary>
		/// Ends the background threads of any earlier round and clears the board through ReInit.
		/// With isstop true it stops there, which is how Stop uses it; otherwise InitQuater builds
		/// a fresh board.
		/// </summary>
		private void InitControl(bool isstop = false)
		{
			if (mThread != null)
			{
				mTestThreadStop = true;
				mThread.Abort();
				mThread = null;
			}
			if (mTestThread != null)
			{
				mTestThread.Abort();
				mTestThread = null;
			}
			if (mPlayThread != null)
			{
				mPlayThread.Abort();
				mPlayThread = null;
			}
			ReInit();

			if (isstop)
				return;

			InitQuater();
		}

		/// <summary>
		/// Resets score and multiplier, works out row count and tile size from MinValue and the
		/// control's current size, and fills mList and the 30 shot icons before the drop thread
		/// starts.
		/// </summary>
		private void InitQuater()
		{
			mScore = 0;
			mMultiFaktor = 1;
			Digi.Content = string.Format("{0:0.0}", mScore);

			// Example: MinValue 9.8 gives maxvalue 10.2 and rows = round(0.4 / 0.1) + 1 = 5.
			// MinValue 10.7 gives 11.1, clamped to 10.9, so rows = 3. More than 5 rows is capped
			// at 5.
			MinValue = Math.Round(MinValue, 1);
			var maxvalue = MinValue + 0.4;
			if (maxvalue > 10.9)
				maxvalue = 10.9;
			int rows = (int)Math.Round((Math.Round(maxvalue, 1) - Math.Round(MinValue, 1)) / 0.1, 0) + 1;
			if (rows > 5)
				rows = 5;
			// The tile side is half of the smaller of height/rows and width/rows. Example: 800x600
			// with 5 rows gives 160 and 120, so tmpwidth is 120 and the tile side is 60.
			var tmpheight = (int)(this.ActualHeight / rows);
			var tmpwidth = (int)(this.ActualWidth / rows);
			if (tmpheight < tmpwidth)
				tmpwidth = tmpheight;

			mControlWidth = tmpwidth / 2.0;

			mList = new List<PyramidControl>();
			mRemoving.Clear();
			mShots = new List<ShotControl>();

			// Both branches give each value one row and shrink the row by one tile per step. Not
			// reversed, with MinValue 9.8, gives 9.8 x5, 9.9 x4 up to 10.2 x1; reversed puts the
			// wide rows on the highest values, giving 10.2 x5 down to 9.8 x1.
			if (this.IsRevert)
			{
				double actualvalue = Math.Round(maxvalue, 1);
				while (actualvalue >= Math.Round(MinValue, 1))
				{
					// Centres the row: with width 800, tile side 60 and 5 tiles, the margin is
					// (800 - 300) / 2 = 250.
					var pmargin = (this.ActualWidth - (mControlWidth * rows)) / 2;

					for (int i = 0; i < rows; i++)
					{
						PyramidControl pc = new PyramidControl();
						pc.ShotValue.Content = string.Format("{0:0.0}", actualvalue);
						pc.Height = mControlWidth;
						pc.Width = mControlWidth;
						pc.ShotValue.FontSize = pc.Width * 0.25 < 6 ? 6 : pc.Width * 0.25;
						// From the second tile on, each step is 1.1 tile widths. Example: tiles of
						// 60 start at 250, 316, 382 and so on.
						pc.SetValue(Canvas.LeftProperty, ((mControlWidth + (i == 0 ? 0 : pc.Width * 0.1)) * i) + pmargin);
						// RowNumber holds the row's starting tile count; DoWork splits the list
						// into rows where this value changes.
						pc.RowNumber = rows;

						mList.Add(pc);
					}
					actualvalue = actualvalue - 0.1;
					rows--;
				}
			}
			else
			{
				double actualvalue = Math.Round(MinValue, 1);
				while (actualvalue <= Math.Round(maxvalue, 1))
				{
					var pmargin = (this.ActualWidth - (mControlWidth * rows)) / 2;

					for (int i = 0; i < rows; i++)
					{
						PyramidControl pc = new PyramidControl();
						pc.ShotValue.Content = string.Format("{0:0.0}", actualvalue);
						pc.Height = mControlWidth;
						pc.Width = mControlWidth;
						pc.ShotValue.FontSize = pc.Width * 0.25 < 6 ? 6 : pc.Width * 0.25;
						pc.SetValue(Canvas.LeftProperty, ((mControlWidth + (i == 0 ? 0 : pc.Width * 0.1)) * i) + pmargin);
						pc.RowNumber = rows;

						mList.Add(pc);
					}
					actualvalue = actualvalue + 0.1;
					rows--;
				}
			}

			ShotValue.Visibility = Visibility.Hidden;
			MultiFaktor.Visibility = Visibility.Hidden;
			MultiFaktor.UpdateLayout();

			mDiabolos = new List<System.Windows.Controls.Image>();
			DisplayShots.Children.Clear();
			// Thirty icons, one per allowed shot. Icons 5, 15 and 25 get an extra right margin of
			// 10, so the row of icons is split into groups of five.
			for (int i = 1; i <= 30; i++)
			{
				BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/Diabolo.ico"));
				System.Windows.Controls.Image img = new System.Windows.Controls.Image();
				img.Width = 16;
				img.Height = 16;
				img.Source = logo;
				if (i % 5 == 0 && i % 10 != 0)
					img.Margin = new System.Windows.Thickness(0, 5, 10, 0);
				else
					img.Margin = new System.Windows.Thickness(0, 5, 0, 0);

				DisplayShots.Children.Insert(DisplayShots.Children.Count, img);
				mDiabolos.Add(img);
			}

			// Shots stay blocked until DoWork has added every row and calls StartShotReceive.
			CanShotReceive = false;

			ParameterizedThreadStart pts = new ParameterizedThreadStart(DoWork);
			mThread = new Thread(pts);
			mThread.Start(mList);
		}

		public void StopAnimation()
		{
			// Pauses or resumes the physics simulator attached to GameContent, if one exists.
			PhysicsContext context = PhysicsContext.FindContext(GameContent);

			if (context.Simulator != null)
				context.Simulator.Stop();
		}

		public void StartAnimation()
		{
			PhysicsContext context = PhysicsContext.FindContext(GameContent);

			if (context.Simulator != null)
				context.Simulator.Start();
		}

		/// <summary>
		/// Closes the gate and marks the config as not started. It then adds a banner one tile
		/// high, five tiles wide after 30 shots or four tiles wide otherwise, centred horizontally.
		/// Example: width 800 and tile 60 with game over gives width 300 at left 250.
		/// </summary>
		public void GameFinish()
		{
			CanShotReceive = false;
			ProviderFactory.Instance.PyramidGameProvider.ActualConfig.IsStarted = false;

			FinishGame fg = new FinishGame();
			fg.Height = mControlWidth;
			if (this.IsGameOver)
			{
				fg.lblText.Content = langProvider.GetText("Text215");
				fg.Width = mControlWidth * 5;
			}
			else
			{
				fg.lblText.Content = langProvider.GetText("Text212");
				fg.Width = mControlWidth * 4;
			}

			double xcenter = this.ActualWidth / 2 - fg.Width / 2;
			fg.SetValue(Canvas.LeftProperty, xcenter);
			GameContent.Children.Add(fg);
		}

		public void StartNewGame()
		{
			// Hides the high score panel and marks the config as started before the board is
			// rebuilt.
			HighScoreContent.Visibility = System.Windows.Visibility.Hidden;
			ProviderFactory.Instance.PyramidGameProvider.ActualConfig.IsStarted = true;
			InitControl();
		}

		private void StartRemoveAnimation(PyramidControl pc)
		{
			// The delay is configured in seconds. A dispatcher timer waits it out, then the tile's
			// animation starts.
			mRemoving.Add(pc);
			// The delay is a whole number of milliseconds: a Delay of 1.5 gives 1500 ms.
			var delayTimer = new System.Windows.Threading.DispatcherTimer();
			delayTimer.Interval = TimeSpan.FromMilliseconds((int)(ProviderFactory.Instance.PyramidGameProvider.ActualConfig.Delay * 1000));

			// When the animation finishes, the handler passes the tile to RemoveControl, which
			// takes it out of the board.
			pc.AnimationCompletedEvent += new GALVATRA.ShotAnalyzer.BE.Events.AnimationCompleted(pc_AnimationCompletedEvent);
			delayTimer.Tick += (s, args) =>
			{
				delayTimer.Stop();
				// A tile taken off the board by Stop or a new game during the delay is left alone.
				if (!GameContent.Children.Contains(pc))
					return;
				pc.Animation.Begin();
			};
			delayTimer.Start();
		}

		/// <summary>
		/// Raised by a tile once its removal animation ends.
		/// </summary>
		private void pc_AnimationCompletedEvent(object sender, EventArgs e)
		{
			this.RemoveControl((PyramidControl)sender);
		}

		/// <summary>
		/// Scores one shot trace. Traces with Result -1, shots before the board is ready and shots
		/// after the round has ended are ignored. The shot value comes from the device's result if
		/// present, otherwise from the shot's coordinates, target type and calibre.
		/// </summary>
		public void AddShot(GALVATRA.ShotAnalyzer.BE.ElementTrace et)
		{
			if (!CanShotReceive)
				return;

			if (et.Result != -1 && mList != null && mList.Count > 0)
			{
				double val = et.AnlagenShot != null ? et.AnlagenShot.Result : ProviderFactory.Instance.CalcProvider.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), TargetType, Kaliber);
				ShotValue.Content = string.Format("{0:0.0}", val);
				ShotValue.Visibility = Visibility.Visible;
				MultiFaktor.Visibility = Visibility.Hidden;
				MultiFaktor.UpdateLayout();

				// A value below MinValue is a miss: the multiplier resets and the icon turns red.
				if (val >= MinValue)
				{
					//passende PyramidControle zum Schuss finden
					List<PyramidControl> OnlySamePyramidControl = mList.Where(n => ProviderFactory.Instance.CalcProvider.ConvertToDouble(n.ShotValue.Content.ToString()) == Math.Round(val, 1) && !mRemoving.Contains(n)).ToList();
					// Mixed-up picking: Next(1, Count + 1) minus one gives a uniform index from 0
					// to Count - 1 among the free tiles of exactly the rounded value.
					if (OnlySamePyramidControl.Count > 0)
					{
						// The multiplier shown is the one applied by AddToScore, which then raises
						// it.
						int randoriginal = mRand.Next(1, OnlySamePyramidControl.Count + 1);
						StartRemoveAnimation(OnlySamePyramidControl[randoriginal - 1]);
						MultiFaktor.Content = string.Format("x {0}", mMultiFaktor);
						AddToScore(val);
						MultiFaktor.Visibility = Visibility.Visible;

						BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloGreen.ico"));
						// mShots does not yet contain this shot, so its Count is the zero-based
						// index of this shot's icon.
						mDiabolos[mShots.Count].Source = logo;
					}
					else
					{
						bool wastreffer = false;
						// With no free tile of that exact value, the search steps down by 0.1
						// until MinValue. Example: a 10.4 on a 9.8-10.2 board checks 10.4 and 10.3
						// and then takes a 10.2 tile. The score still uses the shot's own value,
						// not the tile's.
						for (double i = val; i >= MinValue; i = i - 0.1)
						{
							OnlySamePyramidControl = mList.Where(n => ProviderFactory.Instance.CalcProvider.ConvertToDouble(n.ShotValue.Content.ToString()) == Math.Round(i, 1) && !mRemoving.Contains(n)).ToList();

							if (OnlySamePyramidControl.Count > 0)
							{
								int randsub = mRand.Next(1, OnlySamePyramidControl.Count + 1);
								StartRemoveAnimation(OnlySamePyramidControl[randsub - 1]);
								MultiFaktor.Content = string.Format("x {0}", mMultiFaktor);
								AddToScore(val);
								MultiFaktor.Visibility = Visibility.Visible;
								wastreffer = true;

								BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloGreen.ico"));
								mDiabolos[mShots.Count].Source = logo;

								break;
							}
						}
						// No lower tile left either, so the shot counts as a miss.
						if (!wastreffer)
						{
							mMultiFaktor = 1;

							BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloRed.ico"));
							mDiabolos[mShots.Count].Source = logo;
						}
					}
				}
				else
				{
					mMultiFaktor = 1;

					BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/ShotAnalyzer;component/Images/DiaboloRed.ico"));
					mDiabolos[mShots.Count].Source = logo;
				}

				// Every accepted shot, hit or miss, gets a marker at a random left position within
				// the parent's width, shifted left by one tile. The marker is kept in mShots for
				// the replay and not placed on the canvas yet.
				ShotControl sc = new ShotControl();
				sc.Width = mControlWidth;
				sc.Height = mControlWidth;

				double actualWidth = (double)Parent.GetValue(Canvas.ActualWidthProperty);
				int rand = mRand.Next((int)actualWidth);
				sc.SetValue(Canvas.LeftProperty, rand - mControlWidth);
				sc.Treffer.StartShotNumber = mShots.Count + 1;
				sc.Shot = et;

				mShots.Add(sc);

				// The 30th shot ends the round at once; RemoveControl checks IsGameOver and no
				// longer touches the board or the high scores after that.
				this.IsGameOver = mShots.Count < 30 ? false : true;

				if (this.IsGameOver)
				{
					CanShotReceive = false;
					this.GameFinish();
				}
			}
		}

		/// <summary>
		/// Ends the round without a result: it blocks shots, stops the threads and clears the board
		/// without building a new one.
		/// </summary>
		public void Stop()
		{
			ProviderFactory.Instance.PyramidGameProvider.ActualConfig.IsStarted = false;
			CanShotReceive = false;
			InitControl(true);
		}

		/// <summary>
		/// Completion handler for a tile's removal. It removes the tile's physics entity and its
		/// canvas child, searching backward so that removing by index stays valid, then takes it
		/// out of mList.
		/// </summary>
		private void RemoveControl(PyramidControl pc)
		{
			if (this.IsGameOver)
				return;

			PhysicsContext context = PhysicsContext.FindContext(GameContent);

			for (int i = context.Simulator.Entities.Count - 1; i >= 0; i--)
			{
				if (context.Simulator.Entities[i].Element.GetType() == typeof(PyramidControl) && pc == context.Simulator.Entities[i].Element)
				{
					context.Simulator.RemoveEntity(context.Simulator.Entities[i]);
					break;
				}
			}

			for (int i = GameContent.Children.Count - 1; i >= 0; i--)
			{
				UIElement e = GameContent.Children[i];
				if (e.GetType() == typeof(PyramidControl) && pc == e)
				{
					GameContent.Children.RemoveAt(i);
					GameContent.UpdateLayout();
					break;
				}
			}

			mList.Remove(pc);

			// Round end: after 30 shots it only shows the banner. A board cleared with fewer shots
			// records a high score, trims the shot icons and replays the shots.
			if (mList.Count == 0 || mShots.Count >= 30)
			{
				this.IsGameOver = mShots.Count < 30 ? false : true;
				pc.Animation.Stop();
				CanShotReceive = false;

				if (this.IsGameOver)
				{
					this.GameFinish();
					return;
				}

				//alle relevanten Highscore Quoten holen
				PyramidGameHighScore hs = ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList.Where(n => n.MinValue == this.MinValue && n.IsRevert == this.IsRevert).FirstOrDefault();
				if (hs == null)
				{
					hs = new PyramidGameHighScore();
					hs.MinValue = Math.Round(this.MinValue, 1);
					hs.IsRevert = this.IsRevert;
					ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList.Add(hs);

					this.InitHighScoreContent();
				}

				//min HighScore ermitteln
				double minhighscore = hs.Shooter.Count > 0 ? hs.Shooter.Min(n => n.Score) : 0;
				double maxhighscore = hs.Shooter.Count > 0 ? hs.Shooter.Max(n => n.Score) : 0;

				if (hs.Shooter.Count >= 10)
				{
					minhighscore = hs.Shooter.Min(n => n.Score);
				}

				// A result is stored if the table has fewer than 10 entries or if it beats the
				// lowest stored score.
				if (mScore > minhighscore || hs.Shooter.Count < 10 || mShots.Count == 30)
				{
					// Trimming happens at 10 or more entries: the best 9 are kept and the new
					// entry makes 10.
					if (hs.Shooter.Count >= 10)
					{
						List<PyramidGameHighScoreShooter> sortedlist = hs.Shooter.OrderByDescending(n => n.Score).Take(9).ToList();
						hs.Shooter.Clear();
						foreach (PyramidGameHighScoreShooter dp in sortedlist)
							hs.Shooter.Add(dp);

					}
					// The name is "Nachname, Vorname" of the selected shooter, or only Vorname
					// when Nachname is empty; with no selected shooter the name stays unset.
					PyramidGameHighScoreShooter shooter = new PyramidGameHighScoreShooter();
					Shooter selectedShooter = ProviderFactory.Instance.ShooterProvider.ShooterListe.Where(n => n.IsSelected == true).FirstOrDefault<Shooter>();
					if (selectedShooter != null)
					{
						if (string.IsNullOrEmpty(selectedShooter.Nachname))
							shooter.Name = selectedShooter.Vorname;
						else
							shooter.Name = selectedShooter.Nachname + ", " + selectedShooter.Vorname;
					}


					shooter.Score = Math.Round(mScore, 1);
					shooter.ShotCount = mShots.Count;
					hs.Shooter.Add(shooter);

					ProviderFactory.Instance.PyramidGameProvider.SaveHighScore();

					// Rebuilds the displayed score table so that the new entry shows up.
					HighScoreMinValues_SelectionChanged(this, null);
				}

				// Removes the icons after the last shot taken. This relies on DisplayShots holding
				// only the icons, in the order InitQuater inserted them.
				if (mShots.Count < mDiabolos.Count)
				{
					for (int i = mDiabolos.Count - 1; i >= mShots.Count; i--)
					{
						DisplayShots.Children.RemoveAt(i);
					}
				}

				// The board is cleared before the replay, so DoPlay drops the shot markers onto an
				// empty canvas.
				ReInit();

				ParameterizedThreadStart pts = new ParameterizedThreadStart(DoPlay);
				mPlayThread = new Thread(pts);
				mPlayThread.Start(mShots);
			}
		}

		/// <summary>
		/// Runs on the UI thread through the Dispatcher; adds one row of tiles to the physics
		/// canvas.
		/// </summary>
		private void AddControl(List<PyramidControl> pc)
		{
			foreach (PyramidControl p in pc)
			{
				GameContent.Children.Add(p);
			}
		}

		private void AddShotControl(ShotControl sc)
		{
			GameContent.Children.Add(sc);
		}

		/// <summary>
		/// Background drop of the board. It copies the list, waits 500 ms, then adds each run of
		/// tiles with the same RowNumber in one Dispatcher call, waiting 800 ms between rows, and
		/// opens the shot gate only after the last row. The widest row comes first in the list, so
		/// it is placed first.
		/// </summary>
		private void DoWork(object param)
		{
			List<PyramidControl> list = ((List<PyramidControl>)param).Select(n => n).ToList();
			Thread.Sleep(500);

			//var reihen
			List<PyramidControl> itemcounter = new List<PyramidControl>();
			foreach (PyramidControl pc in list)
			{
				if (itemcounter.LastOrDefault() != null && itemcounter.Last().RowNumber != pc.RowNumber)
				{
					this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<List<PyramidControl>>(this.AddControl), itemcounter);
					Thread.Sleep(800);
					itemcounter = new List<PyramidControl>();
				}

				itemcounter.Add(pc);
			}
			if (itemcounter.Count > 0)
			{
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<List<PyramidControl>>(this.AddControl), itemcounter);
			}
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.StartShotReceive));
		}

		private void StartShotReceive()
		{
			CanShotReceive = true;
		}

		/// <summary>
		/// Background replay: it adds one stored shot marker every 500 ms on the UI thread, then
		/// shows the finish banner.
		/// </summary>
		private void DoPlay(object param)
		{
			List<ShotControl> list = ((List<ShotControl>)param);

			for (int i = 0; i < list.Count; i++)
			{
				Thread.Sleep(500);
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<ShotControl>(this.AddShotControl), list[i]);
			}
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.GameFinish));
		}

		/// <summary>
		/// Test feed: it opens the gate, then passes each trace to AddShot on the UI thread every 3
		/// seconds until the list ends or mTestThreadStop is set.
		/// </summary>
		private void DoTestWork(object param)
		{
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.StartShotReceive));
			List<ElementTrace> list = (List<ElementTrace>)param;
			for (int i = 0; i < list.Count; i++)
			{
				if (mTestThreadStop)
					break;

				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<ElementTrace>(this.AddShot), list[i]);
				if (mTestThreadStop)
					break;
				Thread.Sleep(3000);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Example: multiplier 1 and a 10.2 hit give a score of 10.2 and a multiplier of 2; a
		/// following 9.9 adds 19.8, giving 30.0, and a multiplier of 3.
		/// </summary>
		private void AddToScore(double result)
		{
			mScore = mScore + (result * mMultiFaktor);
			Digi.Content = string.Format("{0:0.0}", mScore);
			mMultiFaktor = mMultiFaktor + 1;
		}

		/// <summary>
		/// Clears tiles, shot markers and the banner from both the simulator and the canvas. Other
		/// elements stay. Type checks are exact, so subclasses would not match. Finally it restarts
		/// the simulator if it had stopped.
		/// </summary>
		private void ReInit()
		{
			PhysicsContext tmpcontext = PhysicsContext.FindContext(GameContent);
			if (tmpcontext.Simulator != null)
			{
				for (int i = tmpcontext.Simulator.Entities.Count - 1; i > -1; i--)
				{
					if (tmpcontext.Simulator.Entities[i].Element.GetType() == typeof(PyramidControl)
						|| tmpcontext.Simulator.Entities[i].Element.GetType() == typeof(ShotControl)
						|| tmpcontext.Simulator.Entities[i].Element.GetType() == typeof(FinishGame))
					{
						tmpcontext.Simulator.RemoveEntity(tmpcontext.Simulator.Entities[i]);
					}
				}
				tmpcontext.Simulator.Update();
			}

			for (int i = GameContent.Children.Count - 1; i > -1; i--)
			{
				UIElement e = GameContent.Children[i];
				if (e.GetType() == typeof(PyramidControl)
					|| e.GetType() == typeof(FinishGame)
					|| e.GetType() == typeof(ShotControl))
				{
					GameContent.Children.RemoveAt(i);
					GameContent.UpdateLayout();
				}
			}

			if (tmpcontext.Simulator != null && !tmpcontext.Simulator.IsRunning)
				tmpcontext.Simulator.Start();
		}

		/// <summary>
		/// Builds a test feed from ShotSourceProvider: for each key it takes the first trace with a
		/// result, tags it with the key as ShotIndex, and plays the list through DoTestWork.
		/// </summary>
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			if (ProviderFactory.Instance.ShotSourceProvider.Shots == null)
				return;

			List<ElementTrace> l = new List<ElementTrace>();
			foreach (KeyValuePair<int, List<ElementTrace>> kv in ProviderFactory.Instance.ShotSourceProvider.Shots.ToList())
			{
				ElementTrace t = kv.Value.Where(n => n.Result != -1).FirstOrDefault();
				if (t != null)
				{
					t.ShotIndex = kv.Key;
					l.Add(t);
				}
			}

			CanShotReceive = false;
			mTestThreadStop = false;
			ParameterizedThreadStart pts1 = new ParameterizedThreadStart(DoTestWork);
			mTestThread = new Thread(pts1);
			mTestThread.Start(l);
		}

		/// <summary>
		/// Rebuilds the scene for a new size. It empties the simulator, pulls the game elements off
		/// the canvas, and replaces the rectangles in GameMainGrid with four static black bodies:
		/// rows 0 and 2 span all three columns, and row 1 gets columns 0 and 2, enclosing the
		/// centre cell.
		/// </summary>
		private void ReSize(double newX, double newY)
		{
			PhysicsContext context = PhysicsContext.FindContext(GameContent);
			if (context != null && context.Simulator != null)
			{
				context.Simulator.Stop();

				for (int i = context.Simulator.Entities.Count - 1; i >= 0; i--)
				{
					context.Simulator.RemoveEntity(context.Simulator.Entities[i]);
				}

				List<FrameworkElement> l = new List<FrameworkElement>();
				for (int i = GameContent.Children.Count - 1; i >= 0; i--)
				{
					UIElement e = GameContent.Children[i];
					if (e.GetType() == typeof(PyramidControl)
						|| e.GetType() == typeof(FinishGame)
						|| e.GetType() == typeof(ShotControl))
					{
						l.Add((FrameworkElement)e);
						GameContent.Children.RemoveAt(i);
					}
				}

				GameContent.UpdateLayout();

				for (int i = GameMainGrid.Children.Count - 1; i >= 0; i--)
				{
					if (GameMainGrid.Children[i].GetType() == typeof(System.Windows.Shapes.Rectangle))
						GameMainGrid.Children.RemoveAt(i);
				}
				GameMainGrid.UpdateLayout();

				System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
				rect.Fill = Brushes.Black;
				rect.SetValue(Grid.RowProperty, 0);
				rect.SetValue(Grid.ColumnSpanProperty, 3);
				Interaction.GetBehaviors(rect).Add(new BodyBehavior()
				{
					IsStatic = true,
				});
				GameMainGrid.Children.Add(rect);

				rect = new System.Windows.Shapes.Rectangle();
				rect.Fill = Brushes.Black;
				rect.SetValue(Grid.RowProperty, 2);
				rect.SetValue(Grid.ColumnSpanProperty, 3);
				Interaction.GetBehaviors(rect).Add(new BodyBehavior()
				{
					IsStatic = true,
				});
				GameMainGrid.Children.Add(rect);

				rect = new System.Windows.Shapes.Rectangle();
				rect.Fill = Brushes.Black;
				rect.SetValue(Grid.RowProperty, 1);
				rect.SetValue(Grid.ColumnProperty, 0);
				Interaction.GetBehaviors(rect).Add(new BodyBehavior()
				{
					IsStatic = true,
				});
				GameMainGrid.Children.Add(rect);

				rect = new System.Windows.Shapes.Rectangle();
				rect.Fill = Brushes.Black;
				rect.SetValue(Grid.RowProperty, 1);
				rect.SetValue(Grid.ColumnProperty, 2);
				Interaction.GetBehaviors(rect).Add(new BodyBehavior()
				{
					IsStatic = true,
				});
				GameMainGrid.Children.Add(rect);

				#region neue Berechnungen

				MinValue = Math.Round(MinValue, 1);
				// MinValue + 0.5 gives round(0.5 / 0.1) + 1 = 6 rows, which the cap reduces to 5,
				// so the tile size here is always computed for 5 rows.
				int rows = (int)Math.Round((Math.Round(MinValue + 0.5, 1) - Math.Round(MinValue, 1)) / 0.1, 0) + 1;
				if (rows > 5)
					rows = 5;
				var tmpheight = (int)(this.ActualHeight / rows);
				var tmpwidth = (int)(this.ActualWidth / rows);
				if (tmpheight < tmpwidth)
					tmpwidth = tmpheight;

				mControlWidth = tmpwidth / 2.0;

				mList = new List<PyramidControl>();
				mShots = new List<ShotControl>();
				#endregion

				context.Simulator.Start();

				// Tiles and markers are recreated at the new tile size, with their left position
				// scaled by newX; a tile keeps its label and RowNumber.
				for (int i = 0; i < l.Count; i++)
				{
					if (l[i].GetType() == typeof(PyramidControl))
					{
						PyramidControl pc = ((PyramidControl)l[i]);
						PyramidControl tmppc = new PyramidControl();
						tmppc.ShotValue.Content = pc.ShotValue.Content;
						tmppc.Height = mControlWidth;
						tmppc.Width = mControlWidth;
						tmppc.RowNumber = pc.RowNumber;
						tmppc.SetValue(Canvas.LeftProperty, ((double)pc.GetValue(Canvas.LeftProperty)) * newX);
						tmppc.ShotValue.FontSize = tmppc.Width * 0.25 < 6 ? 6 : tmppc.Width * 0.25;
						mList.Add(tmppc);
					}
					if (l[i].GetType() == typeof(ShotControl))
					{
						ShotControl sc = ((ShotControl)l[i]);
						ShotControl tmpsc = new ShotControl();
						tmpsc.Shot = sc.Shot;
						tmpsc.Width = mControlWidth;
						tmpsc.Height = mControlWidth;
						tmpsc.SetValue(Canvas.LeftProperty, ((double)sc.GetValue(Canvas.LeftProperty)) * newX);
						tmpsc.Shot.ShotIndex = sc.Shot.ShotIndex;

						mShots.Add(tmpsc);
					}
					if (l[i].GetType() == typeof(FinishGame))
					{
						FinishGame fg = ((FinishGame)l[i]);
						FinishGame tmpfg = new FinishGame();
						tmpfg.Height = mControlWidth;
						tmpfg.SetValue(Canvas.LeftProperty, ((double)fg.GetValue(Canvas.LeftProperty)) * newX);
						if (this.IsGameOver)
						{
							tmpfg.lblText.Content = "Game Over";
							tmpfg.Width = mControlWidth * 5;
						}
						else
						{
							tmpfg.lblText.Content = "Finish";
							tmpfg.Width = mControlWidth * 4;
						}
					}
				}

				ParameterizedThreadStart pts = new ParameterizedThreadStart(DoWork);
				mThread = new Thread(pts);
				// Sorting by RowNumber in descending order restores the widest-row-first order
				// that DoWork expects.
				mThread.Start(mList.OrderByDescending(n => n.RowNumber).ToList());
			}
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Size ratios. Example: a width going from 800 to 1000 gives newX = 1.25.
			double newX = (e.NewSize.Width * 100 / e.PreviousSize.Width) / 100;
			double newY = (e.NewSize.Height * 100 / e.PreviousSize.Height) / 100;
		}

		/// <summary>
		/// Toggles the high score panel; it is rebuilt each time it is shown, so it reflects the
		/// latest saved list.
		/// </summary>
		private void HighScoreBtn_Click(object sender, RoutedEventArgs e)
		{
			if (HighScoreContent.Visibility != System.Windows.Visibility.Visible)
			{
				this.InitHighScoreContent();
				HighScoreContent.Visibility = Visibility.Visible;
			}
			else
				HighScoreContent.Visibility = System.Windows.Visibility.Hidden;
		}
		#region Combobox
		/// <summary>
		/// Builds the selector of MinValue and IsRevert pairs. Setting index 0 raises
		/// SelectionChanged, which draws the table for the first pair; with no pairs the panel
		/// holds only the label and an empty combo box.
		/// </summary>
		private void InitHighScoreContent()
		{
			HighScoreContent.Children.Clear();

			// Each pair becomes text such as "Min: 09.8 R: 1" for MinValue 9.8 reversed.
			// HighScoreMinValues_SelectionChanged parses this exact format back.
			List<string> l = ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList.Select(n => string.Format("Min: {0:00.0} R: {1:0}", n.MinValue, (n.IsRevert ? 1 : 0))).Distinct().ToList();

			var stackpanel = new System.Windows.Controls.StackPanel();
			stackpanel.Margin = new System.Windows.Thickness(0, 0, 0, 5);
			stackpanel.Orientation = Orientation.Horizontal;
			Label lbl = new Label();
			lbl.Content = "Min-Wert: ";
			lbl.FontSize = 14;
			lbl.FontWeight = FontWeights.Bold;
			lbl.Foreground = System.Windows.Media.Brushes.White;
			stackpanel.Children.Add(lbl);

			HighScoreMinValues = new System.Windows.Controls.ComboBox();
			HighScoreMinValues.HorizontalContentAlignment = HorizontalAlignment.Center;
			HighScoreMinValues.FontSize = 14;
			HighScoreMinValues.FontWeight = FontWeights.Bold;
			HighScoreMinValues.Width = 100;
			HighScoreMinValues.SelectionChanged += new SelectionChangedEventHandler(this.HighScoreMinValues_SelectionChanged);
			HighScoreMinValues.ItemsSource = l;
			stackpanel.Children.Add(HighScoreMinValues);
			HighScoreContent.Children.Add(stackpanel);

			if (l.Count > 0)
				HighScoreMinValues.SelectedIndex = 0;
		}

		/// <summary>
		/// Replaces the score table for the selected pair. The previous table, which is the only
		/// Grid in the panel, is removed first. This also runs from RemoveControl with no event
		/// arguments.
		/// </summary>
		private void HighScoreMinValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int count = HighScoreContent.Children.Count;
			for (int i = 0; i < count; i++)
			{
				if (HighScoreContent.Children[i] is Grid)
				{
					HighScoreContent.Children.RemoveAt(i);
					break;
				}
			}

			if (HighScoreMinValues == null)
				return;

			string s = HighScoreMinValues.SelectedItem.ToString();
			// Example: "Min: 09.8 R: 1" has "Min:" at 0 and "R:" at 10, so Substring(5, 5) gives
			// "09.8 " and trims to "09.8"; Substring(13, 1) gives "1".
			string minValue = s.Substring(s.IndexOf("Min:") + 5, s.IndexOf("R:") - (s.IndexOf("Min:") + 5)).Trim();
			string isreverseValue = s.Substring(s.IndexOf("R:") + 3, s.Length - (s.IndexOf("R:") + 3)).Trim();

			List<PyramidGameHighScoreShooter> l = ProviderFactory.Instance.PyramidGameProvider.ActualConfig.HighScoreList.Where(n => n.MinValue == ProviderFactory.Instance.CalcProvider.ConvertToDouble(minValue) && n.IsRevert == (isreverseValue.Equals("1") ? true : false)).First().Shooter.OrderByDescending(n => n.Score).ToList();

			int counter = 0;

			// A fixed 10-row table: rank, name and score columns over a rounded gradient
			// background spanning all rows.
			Grid g = new Grid();
			g.Name = "HighScoreGrid";
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			g.ColumnDefinitions.Add(new ColumnDefinition() { });
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			for (int i = 0; i < 10; i++)
				g.RowDefinitions.Add(new RowDefinition() { });

			System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
			rect.RadiusX = 10;
			rect.RadiusY = 10;
			rect.SetValue(Grid.RowSpanProperty, 10);
			rect.SetValue(Grid.ColumnSpanProperty, 3);
			var brush = new System.Windows.Media.LinearGradientBrush();
			brush.StartPoint = new Point(0.5, 0);
			brush.EndPoint = new Point(0.5, 1);
			brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(255, 34, 59, 132), 0.0));
			brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(255, 75, 148, 236), 1.0));
			rect.Fill = brush;
			g.Children.Add(rect);

			// Entries in descending order of score fill the rows from the top, ranked 01, 02 and
			// so on.
			foreach (PyramidGameHighScoreShooter hsdp in l)
			{
				var label = new Label();
				label.Margin = new System.Windows.Thickness(5, 5, 0, 0);
				label.FontSize = 12;
				label.Foreground = System.Windows.Media.Brushes.White;
				label.Name = "Rank" + (counter + 1).ToString();
				label.Content = string.Format("{0:00}.", (counter + 1));
				label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
				label.SetValue(Grid.RowProperty, counter);
				label.SetValue(Grid.ColumnProperty, 0);
				g.Children.Add(label);

				label = new Label();
				label.Margin = new System.Windows.Thickness(0, 5, 0, 0);
				label.FontSize = 12;
				label.Foreground = System.Windows.Media.Brushes.White;
				label.Name = "ShooterName" + (counter + 1).ToString();
				label.Content = string.Format("{0}", hsdp.Name);
				label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
				label.SetValue(Grid.RowProperty, counter);
				label.SetValue(Grid.ColumnProperty, 1);
				g.Children.Add(label);

				label = new Label();
				label.Margin = new System.Windows.Thickness(0, 5, 5, 0);
				label.FontSize = 12;
				label.Foreground = System.Windows.Media.Brushes.White;
				label.Name = "HighScore" + (counter + 1).ToString();
				label.Content = string.Format("{0:0.0}", hsdp.Score);
				label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
				label.SetValue(Grid.RowProperty, counter);
				label.SetValue(Grid.ColumnProperty, 2);
				g.Children.Add(label);

				counter++;
			}
			// Unused rows up to 10 get a rank, an empty name and a score of "0.0".
			if (counter < 10)
			{
				for (int i = counter; i < 10; i++)
				{
					var label = new Label();
					label.Margin = new System.Windows.Thickness(5, 5, 0, 0);
					label.FontSize = 12;
					label.Foreground = System.Windows.Media.Brushes.White;
					label.Name = "Rank" + (counter + 1).ToString();
					label.Content = string.Format("{0:00}.", (counter + 1));
					label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
					label.SetValue(Grid.RowProperty, counter);
					label.SetValue(Grid.ColumnProperty, 0);
					g.Children.Add(label);

					label = new Label();
					label.Margin = new System.Windows.Thickness(0, 5, 0, 0);
					label.FontSize = 12;
					label.Foreground = System.Windows.Media.Brushes.White;
					label.Name = "ShooterName" + (counter + 1).ToString();
					label.Content = "";
					label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
					label.SetValue(Grid.RowProperty, counter);
					label.SetValue(Grid.ColumnProperty, 1);
					g.Children.Add(label);

					label = new Label();
					label.Margin = new System.Windows.Thickness(0, 5, 5, 0);
					label.FontSize = 12;
					label.Foreground = System.Windows.Media.Brushes.White;
					label.Name = "HighScore" + (counter + 1).ToString();
					label.Content = "0.0";
					label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
					label.SetValue(Grid.RowProperty, counter);
					label.SetValue(Grid.ColumnProperty, 2);
					g.Children.Add(label);

					counter++;
				}
			}

			HighScoreContent.Children.Add(g);
		}
		#endregion Combobox

		#endregion Methoden
	}
}
