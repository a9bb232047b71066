/*
 * Lays out the shot section of a printed report: first the Probe series, then the Wettkampf
 * series, grouped ten to a row. Each row shows its start time, duration and end time, then one
 * small target image and score per series, then a combined target with middle point, spread and
 * score total. PrintShotsEx takes and returns the PrintPageEventArgs of one page. It keeps its
 * place across pages in ProbeIndex and WettkampfIndex, which hold the next row to draw, or -1 once
 * a group is done. When a row pushes the layout past the bottom margin it sets HasMorePages and
 * returns, so the next call resumes at the stored row; the flags mIsShotsPrinted, mIsChartPrinted
 * and mIsDiaryPrinted tell the surrounding page code which sections remain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using System.Drawing.Drawing2D;
using GALVATRA.ShotAnalyzer.BE.Convexhull;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class PrintProvider : BaseProvider, IDisposable
    {
  		/// <summary>
  		/// Draws as many shot rows as fit on the page described by e and returns that same e with
  		/// HasMorePages set. Returns at once, drawing nothing, when mIsShotsPrinted is already set.
  		/// </summary>
  		private PrintPageEventArgs PrintShotsEx(PrintPageEventArgs e)
        {
        	if (mIsShotsPrinted)
                return e;
				// tested stays true unless the first trace of the first series has Result -1. It
				// then picks DrawElridexValues over DrawValues and switches on the per-line sum
				// block.
				bool tested = true;
            // Both later sections are marked done while shot pages are still being produced; the
            // end of this method sets the flags again once every row is drawn.
            mIsChartPrinted = true;
            mIsDiaryPrinted = true;

  			// Read once into a local; every target image drawn on this page comes from this
  			// provider.
  			TrefferBildProvider trefferbildProvider = TrefferBildProvider;

            // mFirstShotTime comes from the Probe group whenever it has series; the Wettkampf
            // group is consulted only when Probe is empty.
            if (Probe.Count > 0)
            {
                // StartProbe equal to DateTime.MinValue means no start time is configured;
                // StartMatch follows the same convention throughout this method.
                if (this.ShotSourceProvider.StartProbe != DateTime.MinValue)
                {
                    mFirstShotTime = this.ShotSourceProvider.StartProbe;
                }
                else
                {
	           	    tested = (Probe[0].First().Result != -1);
                    // Precondition: the first series must hold at least one trace whose Result is
                    // not -1, since First() throws on an empty sequence.
                    mFirstShotTime = Probe[0].Where(n => (n.Result != -1)).First().Time;
                }
            }
            else if (Wettkampf.Count > 0)
            {
                if (this.ShotSourceProvider.StartMatch != DateTime.MinValue)
                {
                    mFirstShotTime = this.ShotSourceProvider.StartMatch;
                }
                else
                {
                	tested = Wettkampf[0].First().Result != -1;
                    // Same rule as for Probe: the first Wettkampf series needs a trace with Result
                    // other than -1.
                    mFirstShotTime = Wettkampf[0].Where(n => (n.Result != -1)).First().Time;
                }
            }
            
            ///////////////////////////////////////
            int y = 90;
            String text;
            int imgsize = 20;
            int Imgdistance = 10;
            // lineCount is the number of ten-series rows, rounded up. For 23 Probe series, 23 / 10
            // = 2 and 2.3 - 2 > 0, so lineCount becomes 3, and the last row holds series 21 to 23.
            int lineCount = Probe.Count / 10;
  			if ((Probe.Count / 10f) - lineCount > 0)
  				lineCount++;
  			// startIndex and endIndex are 1-based, inclusive series numbers of the current row.
  			// They start as 1 and 10 and are recomputed from ProbeIndex or WettkampfIndex before
  			// each group is drawn.
  			int startIndex = 0 * 10 + 1;
  			int endIndex = 0 * 10 + 10;
  			// start is the row to resume at, so a page continues where the previous call stopped.
  			int start=ProbeIndex;
  			// StartY is the running vertical position on this page and moves down as the header
  			// and rows are drawn.
  			int StartY = y;
  			// x (20) serves as a vertical gap below and is also passed to DrawHeader.
  			int x = 20;
  			int ystep = 40;

  			// The 10-point fonts serve the header and the Probe group title; the 8-point fonts
  			// serve the rows.
  			Font sumfont = new Font("Arial", 10, FontStyle.Bold);
			Font headerfont = new Font("Arial", 10);
  			Font sumfont2 = new Font("Arial", 8, FontStyle.Bold);
			Font headerfont2 = new Font("Arial", 8);
            Brush color = Brushes.Black;

            //Kopfzeile und Sätze
            List<ElementTrace> hightestlist = 
  				Wettkampf.Select(n => n.FirstOrDefault(m => (m.Result != -1))).ToList();
            // hightestlist holds the first trace with Result other than -1 of each Wettkampf
            // series, or null for a series without one. When Wettkampf has no series, both it and
            // list switch to the Probe group, so the header describes whichever group exists.
            List<List<ElementTrace>> list = Wettkampf;
            if (hightestlist.Count == 0)
            {
            	hightestlist = Probe.Select(n => n.FirstOrDefault(m => (m.Result != -1))).ToList();
            	list = Probe;
            }
            // The header is drawn only on page 1. DrawHeader returns the Y below it, and a gap of
            // 2 * x (40) follows; later pages start 20 below the initial 90.
            if (mPageCounter == 1)
            {
                StartY=DrawHeader(e, hightestlist, trefferbildProvider, StartY, 
                                   sumfont, color, headerfont, ystep, x, list);
                StartY+=x*2;
            }
            else
            {
                StartY+=x;
            }
            
            // ProbeIndex is -1 once every Probe row has been printed, so later pages skip straight
            // to the Wettkampf group.
            if (ProbeIndex != -1)
            {
	           	// The group title is drawn only when the group starts on this page, not on
	           	// continuation pages.
	           	if ((Probe.Count > 0) && (ProbeIndex == 0))
	            {
	                e.Graphics.DrawString(mLangProvider.GetText("Text241"), sumfont, Brushes.Black,
	                    e.MarginBounds.Left - 50, StartY);
	                StartY += 25;
	            }
	            // islast marks the short final row, whose endIndex is clamped to the series count.
	            bool islast = false;
	            // For ProbeIndex 2 the row covers series 21 to 30; at the end of each row both
	            // bounds move on by ten.
	            startIndex = ((ProbeIndex * 10) + 1);
	            endIndex = ((ProbeIndex * 10) + 10);
	            // Each pass draws one row of up to ten series and may stop early at a page break.
	            for (int i = start; i < lineCount; i++)
	            {
	            	if (Probe.Count <= endIndex)
	            	{
	            		endIndex=Probe.Count;
	            		islast = true;
	            	}
	            	// templist holds the ten series of the previous row, so times can be measured
	            	// from that row's last trace. Only the last row can be shorter than ten, so
	            	// for i > 0 the previous row is always full.
	            	List<List<ElementTrace>> templist= new List<List<ElementTrace>>();
				
	                //für die letzte Seite der vorhergehenden Serie
	                if (i > 0)
	                {
		                for(int x2 = (i-1)*10; x2 < ((i-1)*10+10); x2++)
								templist.Add(Probe[x2]);
	                }
					
	                // linelist holds this row's series, turning the 1-based bounds into 0-based
	                // positions: series 21 to 23 are Probe[20] to Probe[22].
	                List<List<ElementTrace>> linelist = new List<List<ElementTrace>>();
	                for(int x2 = startIndex-1; x2 < endIndex; x2++)
							linelist.Add(Probe[x2]);
					// img is replaced for each series and ends as the group target; its Width
					// drives the horizontal spacing.
					Image img = null;

	                //Nummerierung vor jeder Serie
					int StartX = e.MarginBounds.Left - 50;
					// The row number is 1-based and printed at MarginBounds.Left - 50, left of the
					// margin.
					text = (i + 1) + ".";
					e.Graphics.DrawString(text, sumfont2, Brushes.Black, StartX, StartY);
					StartX += 20;
					

					//Schusszeit
					ElementTrace first = linelist.First().First();
					// first is the first trace of the row's first series and last is the final
					// trace of its last series. Both can be traces with Result -1, unlike the shot
					// chosen per series below.
					ElementTrace last = linelist[linelist.Count -1].Last();
                	// The start time falls back in this order: configured StartProbe (first Probe
                	// line only), then the end of the previous line, then this
                	// line's first trace.
                	if ((i == 0) && (this.ShotSourceProvider.StartProbe != DateTime.MinValue))
						text = this.ShotSourceProvider.StartProbe.ToString("HH:mm");
                	else if (templist.Count > 0) 
						text = templist.Last().Last().Time.ToString("HH:mm");
                	else
						text = first.Time.ToString("HH:mm");

                	// This is the start-time cell: text and a 45-wide box of one text height. The
                	// duration and end-time cells stack below it at one and two text heights.
                	SizeF measureString = e.Graphics.MeasureString(text, headerfont2);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX, StartY);
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black), StartX, StartY, 45, measureString.Height);


                    //duration of the series
                    ElementTrace nexttimestamp = null;
                    // nexttimestamp is the first trace of Probe[endIndex], the series right after
                    // this row in 0-based terms. It is looked up only when endIndex + 1 is below
                    // the count, and gives the pause after the row's last series.
                    if (endIndex + 1 < Probe.Count)
                    	nexttimestamp = Probe[endIndex].FirstOrDefault();
                    TimeSpan duration;
                    // The first matching case wins. The only Probe row, with both start times set,
                    // spans StartProbe to StartMatch. The first row with StartProbe runs from
                    // StartProbe to last. The final row with StartMatch runs to StartMatch from
                    // the previous row's end, or from first. Other rows run from the previous
                    // row's end, or from first, to last.
                    if ((i == 0) && (i + 1 == lineCount)
                    	&& (this.ShotSourceProvider.StartProbe != DateTime.MinValue)
                    	&& (this.ShotSourceProvider.StartMatch != DateTime.MinValue))
                    	duration = this.ShotSourceProvider.StartMatch.Subtract(this.ShotSourceProvider.StartProbe);
                	else if ((i == 0) && (this.ShotSourceProvider.StartProbe != DateTime.MinValue))
						duration = last.Time.Subtract(this.ShotSourceProvider.StartProbe);
                	else if ((i + 1 == lineCount) && (this.ShotSourceProvider.StartMatch != DateTime.MinValue))
                	{
						if (templist.Count > 0)
							duration = this.ShotSourceProvider.StartMatch.Subtract(templist.Last().Last().Time);
						else
                    		duration = this.ShotSourceProvider.StartMatch.Subtract(first.Time);
                	}
					else if (templist.Count > 0) 
						duration = last.Time.Subtract(templist.Last().Last().Time);
                	else
						duration = last.Time.Subtract(first.Time);

                    // Only the Minutes and Seconds components are printed, so hours are dropped: a
                    // span of 1:05:03 prints as 05:03.
                    text = string.Format("{0:D2}:{1:D2}",duration.Minutes, duration.Seconds);
                	measureString = e.Graphics.MeasureString(text, headerfont2);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX, StartY + measureString.Height);
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black), StartX, StartY + measureString.Height, 45, measureString.Height);
                    
                    //Ende der Serie
                	if ((i + 1 == lineCount) && (this.ShotSourceProvider.StartMatch != DateTime.MinValue))
                		text = this.ShotSourceProvider.StartMatch.ToString("HH:mm");
					else
						text = last.Time.ToString("HH:mm");

                	// The end-time cell shows StartMatch for the final Probe row when it is
                	// configured, and otherwise the time of the row's last trace.
                	measureString = e.Graphics.MeasureString(text, headerfont2);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX, StartY + (measureString.Height * 2));
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black), StartX, StartY + (measureString.Height * 2), 45, measureString.Height);
                    //50 Pixel nach rechts ansetzen
					StartX += 50;

					//Trefferbilder mit Auswertungen
					double sum = 0;
					int value = 0;
					double scale = 0;
					// sums collects row totals in an ElementTrace. Result adds the printed scores,
					// and each phase field adds the chosen shot's value, for DrawSumElridexValues.
					ElementTrace sums = new ElementTrace(first.Time, 0, 0, Color.Green, false, 0);
					// maxY keeps the height returned by the last value-drawing call and sets the
					// row height.
					float maxY = 0;
					// Diffs counts chosen shots whose AllgemRythmus is 0 and is passed on with the
					// sums.
					int Diffs = 0;
                    // j runs over 1-based series numbers; j - startIndex is the position within
                    // linelist.
                    for (int j = startIndex; j <= endIndex; j++)
                    {
                    	// The shot shown for a series is its first trace with Result other than
                    	// -1; a series without one makes First() throw.
                    	ElementTrace min = linelist[j - startIndex].Where(n => n.Result != -1).First();
                        // _duration is the pause in milliseconds from this series' last trace to
                        // the next series' first trace. It stays 0 when no next series is known.
                        double _duration=0;
			            if (j + 1 <= endIndex) 
			            {
			                ElementTrace firstno = linelist[j + 1 - startIndex].FirstOrDefault();
			                if (firstno != null) 
			                {
			                    ElementTrace lastno = linelist[j - startIndex].LastOrDefault();
			                    if (lastno != null)
			                        _duration = firstno.Time.Subtract(lastno.Time).TotalMilliseconds;
			                }
			            }
                        // For the row's last series, the pause is measured to nexttimestamp when
                        // that trace was found.
                        if ((j == endIndex) && (nexttimestamp!=null))
                        {
			                ElementTrace lastno = linelist[j - startIndex].LastOrDefault();
			                if (lastno != null)
	                        	_duration = nexttimestamp.Time.Subtract(lastno.Time).TotalMilliseconds;
                        }
                        //Targets with shoot
                        img = trefferbildProvider.CreatePrintTarget(new List<ElementTrace>() { min }, 45, 45, mTargetTyp, mKaliber, mCfg);
                        // Each series gets its own 45 by 45 target showing only its chosen shot.
                        e.Graphics.DrawImage(img, StartX, StartY, img.Width, img.Height);
                        //Zeitliche Markierung im farbe
                        if ((int)Math.Round(_duration,0) > 120000)
                        {
                            // Pauses over 120000 ms (two minutes) get a red dotted bar 5 wide at
                            // StartX + 48; pauses over 60000 ms get a green one. The rounded value
                            // is compared, so 60000.4 ms becomes 60000 and draws no bar.
                            Pen pen=new Pen(Brushes.Red);
                            pen.DashPattern = new float[] {1.0F, 1.0F};
                            pen.Width = 5;
                            int strich=48;
                            e.Graphics.DrawLine(pen, StartX+strich, StartY, StartX+strich, StartY+strich);
                        }
                        else if ((int)Math.Round(_duration,0) > 60000)
                        {
                            Pen pen=new Pen(Brushes.Green);
                            pen.DashPattern = new float[] {1.0F, 1.0F};
                            pen.Width = 5;
                            int strich=48;
                            e.Graphics.DrawLine(pen, StartX+strich, StartY, StartX+strich, StartY+strich);
                        }
                        //Schusswerte 

                        scale=min.AnlagenShot!=null?min.AnlagenShot.Result:CalcProvider.getSchusswert(new PointF((float)min.X, (float)min.Y), mTargetTyp, mKaliber);
                        // The score comes from AnlagenShot.Result when that is set, else from
                        // CalcProvider.getSchusswert on the shot's X/Y with mTargetTyp and
                        // mKaliber. It prints with one decimal and gets a * above 10.1, so 10.2
                        // prints as 10.2*.
                        text = string.Format("{0:F1}", scale);
                        if (scale > 10.1)
                            text += "*";
                        // Probe scores are right-aligned in a box 5 below the image.
                        measureString = e.Graphics.MeasureString(text, headerfont2);
                        e.Graphics.DrawString(text, headerfont2, Brushes.Black, (StartX + img.Width) - measureString.Width,
                            (StartY + img.Height) + 5);
                        e.Graphics.DrawRectangle(Pens.Black, StartX, StartY + img.Height + 5, img.Width, measureString.Height);

                        //Überschrift der Schusswerte
                        if (j == startIndex)
                        {
                            // The first series also gets the caption of the score row, placed 50
                            // to the left, below the time cells.
                            text = mLangProvider.GetText("Text311");
                            measureString = e.Graphics.MeasureString(text, headerfont2);
                            e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX - 50, StartY + img.Height + 5);
                            e.Graphics.DrawRectangle(Pens.Black, StartX - 50, StartY + img.Height + 5, img.Width, measureString.Height);
                        }
                        // The value drawers get the row's chosen shots and the current series
                        // number j, and return the height they used. Only the height from the
                        // row's last series survives the loop.
                        if (!tested)
                        	maxY=DrawElridexValues(e, measureString, (from n in linelist select n.FirstOrDefault(m=>(m.Result != -1))).ToList(),
                                   j, startIndex, StartX, img, StartY, headerfont2);
                        else
                        	maxY=DrawValues(e, measureString, (from n in linelist select n.FirstOrDefault(m=>(m.Result != -1))).ToList(),
                                   j, startIndex, StartX, img, StartY, headerfont2);
                       
                                   // This totals the scores as printed, which come from
                                   // AnlagenShot or the calculation, not the traces' own Result.
                                   sums.Result += scale;
                        sums.Phase1Pendelwert += min.Phase1Pendelwert;
                        sums.Phase1Speed += min.Phase1Speed;
                        sums.Phase2Halteflaeche += min.Phase2Halteflaeche;
                        sums.Phase2Halteflaeche200 += min.Phase2Halteflaeche200;
                        sums.Phase2Speed += min.Phase2Speed;
                        sums.Phase2ShotDistance += min.Phase2ShotDistance;
                        // Phase2DeepPoint is summed with its sign inverted.
                        sums.Phase2DeepPoint += (min.Phase2DeepPoint*-1);
                        sums.Phase3Halteflaeche += min.Phase3Halteflaeche;
                        sums.Phase3ShotDistance += min.Phase3ShotDistance;
						if (min.AllgemRythmus == 0)
							Diffs++;
                        sums.AllgemRythmus += min.AllgemRythmus;        
                        
                        sum += scale;
                        value += (int)scale;
                        // Each series slot is img.Width plus Imgdistance (10) wide.
                        StartX += img.Width + Imgdistance;
                    }

                    // On a short last row, StartX skips the empty slots so the group target lines
                    // up with full rows. For series 21 to 23, i2 runs from 24 to 30, which is
                    // seven slots.
                    if (islast)
                    {
	                    for(int i2 = endIndex + 1; i2 <= startIndex+9; i2++)
	                    {
	                        StartX += img.Width + Imgdistance;
	                    }
	                }

					//Diagramm
	                //Trefferbild Diagramm
                    List<ElementTrace> mins = linelist.Select(n => n.FirstOrDefault(m=>(m.Result != -1))).ToList();
                    // The group target shows all of the row's chosen shots in one image.
                    // startIndex and endIndex then move to the next row, so 11 to 20 is followed
                    // by 21 to 30.
                    img = trefferbildProvider.CreatePrintTarget(mins, 45, 45, mTargetTyp, mKaliber, mCfg);
					startIndex=endIndex+1;
					endIndex = startIndex + 9;

                    e.Graphics.DrawImage(img, StartX, StartY, img.Width, img.Height);
                    double pp = 0;
					// pp receives the spread value from CalcMiddlePoint and is printed in mm. The
					// middle point X/Y is printed with an explicit "+" for values of zero and
					// above, Y with its sign flipped as in the match group and the header.
					ConvexhullPoint Middlepoint = CalcMiddlePoint(mins, ref pp);
					Middlepoint.y*=-1;
					if (Middlepoint.x >= 0)
						text = string.Format("X= +{0:F1}", Middlepoint.x);
					else
						text = string.Format("X= {0:F1}", Middlepoint.x);

					SizeF stringSize =  e.Graphics.MeasureString(text, headerfont2);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, (StartX + 45)+3,
                        StartY);
					if (Middlepoint.y >= 0)
						text = string.Format("Y= +{0:F1}", Middlepoint.y);
					else
						text = string.Format("Y= {0:F1}", Middlepoint.y);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, (StartX + 45)+3,
                        (StartY + stringSize.Height));
					text = string.Format("Ø {0:F1}mm", pp);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, (StartX + 45)+3,
                        (StartY + (stringSize.Height * 2)));

                    //Wertung
		            text=string.Format("{0:F1}", sums.Result);
			        // The row total of printed scores is drawn in bold, right-aligned in a box
			        // under the group target.
			        measureString = e.Graphics.MeasureString(text, sumfont2);
                	e.Graphics.DrawString(text, sumfont2, Brushes.Black, StartX + img.Width - measureString.Width,
                       	(StartY + img.Height) + 5);
                	e.Graphics.DrawRectangle(Pens.Black, StartX, StartY + img.Height + 5, img.Width, measureString.Height);

					// The row sums and the Diffs count are printed only in the !tested layout.
					if (!tested)
                		DrawSumElridexValues(e, measureString, sums, linelist.Count, 
                                   sumfont2, StartX, img, StartY, Diffs);
                        
                    // The row advance is the larger of img.Width + imgsize (20) and maxY + 65.
                    // With a 45-wide image and maxY of 60, 65 < 125, so StartY moves down by 125.
                    if (StartY + img.Width + imgsize < StartY+maxY+imgsize + 45)
                        StartY = StartY+(int)maxY+imgsize+45;
                    else
                        StartY = StartY + img.Width + imgsize;
                    // The page break check adds maxY once more on top of the advanced StartY, so
                    // it leaves room for another block of the same height. The early return
                    // happens while lines remain, or when the Wettkampf section follows; it then
                    // starts on the next page.
                    if (StartY + maxY + imgsize+45 > e.MarginBounds.Bottom)
                    {
       					// HasMorePages is set and ProbeIndex stores the next row before any
       					// return, so the next call resumes there.
       					e.HasMorePages = true;
						ProbeIndex = i+1;
		               	if (ProbeIndex < lineCount)
		               		return e;
		               	// After the last Probe row ProbeIndex becomes -1. With no Wettkampf
		               	// series, the method falls through and finishes on this page.
		               	ProbeIndex = -1;
		               	if (Wettkampf.Count > 0)
		               		return e;
                    }
	                
	            }
	            // Reached when the Probe rows end on this page without an early return; it marks
	            // the group finished.
	            ProbeIndex = -1;
			}
            //Wettkampf ab hier
            if (WettkampfIndex != -1)
            {
	           	// The match title uses its own bold 10-point font and language text key.
	           	if ((Wettkampf.Count > 0) && (WettkampfIndex == 0))
	            {
	                e.Graphics.DrawString(mLangProvider.GetText("Text310"),
	                     new Font("Arial", 10, FontStyle.Bold), Brushes.Black, e.MarginBounds.Left - 50, StartY);
	                StartY += 25;
	            }

	            // Rows are counted again for the Wettkampf group, rounding up as for Probe.
	            lineCount = Wettkampf.Count / 10;
	  			if ((Wettkampf.Count / 10f) - lineCount > 0)
	  				lineCount++;
	  			startIndex = ((WettkampfIndex * 10) + 1);
	            endIndex = ((WettkampfIndex * 10) + 10);
	  			start=WettkampfIndex;
	  			imgsize = 20;
	  			bool islast = false;

	            for (int i = start; i < lineCount; i++)
	            {
	            	if (Wettkampf.Count <= endIndex)
	            	{
	            		endIndex=Wettkampf.Count;
	            		islast = true;
	            	}
	            	// templist again holds the full previous row.
	            	List<List<ElementTrace>> templist= new List<List<ElementTrace>>();
				
	                //für die letzte Seite der vorhergehenden Serie
	                if (i > 0)
	                {
		                for(int x2 = (i-1)*10; x2 < ((i-1)*10+10); x2++)
								templist.Add(Wettkampf[x2]);
	                }
					
	                List<List<ElementTrace>> linelist = new List<List<ElementTrace>>();
	                for(int x2 = startIndex-1; x2 < endIndex; x2++)
							linelist.Add(Wettkampf[x2]);
					Image img = null;
					SizeF measureString;

	                //Nummerierung vor jeder Serie
					int StartX = e.MarginBounds.Left - 50;
					text = (i + 1) + ".";
					e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX, StartY);
					StartX += 20;
					// Unlike Probe, the time cells here are fixed 34 by 13 boxes at StartY, StartY
					// + 17 and StartY + 34, with each text offset by one. The row number uses the
					// 8-point regular font.
					e.Graphics.DrawRectangle(new Pen(Brushes.Black), StartX, StartY, 34, 13);
					

					//Schusszeit
					ElementTrace first = linelist.FirstOrDefault().FirstOrDefault();
					ElementTrace last = linelist[linelist.Count -1].LastOrDefault();
                	// Only the first match line uses the configured StartMatch
                	// as its start time.
                	if ((i == 0) && (this.ShotSourceProvider.StartMatch != DateTime.MinValue))
						text = this.ShotSourceProvider.StartMatch.ToString("HH:mm");
					else
						text = first.Time.ToString("HH:mm");

                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX+1, StartY+1);
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black), StartX, StartY + 17, 34, 13);


                    //duration of the series
                    TimeSpan duration;
                    // The first row with StartMatch set runs from StartMatch to last; the first
                    // two cases give the same value. Other rows run from the previous row's last
                    // trace, or from first when there is none, to last.
                    if ((i == 0) && (i + 1 == lineCount)
                    	&& (this.ShotSourceProvider.StartMatch != DateTime.MinValue))
                    	duration = last.Time.Subtract(this.ShotSourceProvider.StartMatch);
                	else if ((i == 0) && (this.ShotSourceProvider.StartMatch != DateTime.MinValue))
						duration = last.Time.Subtract(this.ShotSourceProvider.StartMatch);
                	else if (i + 1 == lineCount)
                	{
						if (templist.Count > 0)
							duration = last.Time.Subtract(templist.Last().Last().Time);
						else
                    		duration = last.Time.Subtract(first.Time);
                	}
					else if (templist.Count > 0) 
						duration = last.Time.Subtract(templist.Last().Last().Time);
                	else
						duration = last.Time.Subtract(first.Time);

                    // Printed as minutes and seconds only, as in the Probe group.
                    text = string.Format("{0:D2}:{1:D2}",duration.Minutes, duration.Seconds);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX+1, StartY+18);
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black), StartX, StartY + 34, 34, 13);
                    
                    //Ende der Serie
                	if (i + 1 == lineCount)
                		text = last.Time.ToString("HH:mm");
					else
						text = last.Time.ToString("HH:mm");

                    // Both branches above print the last trace's time, so this end cell never
                    // shows a configured time.
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX+1, StartY+35);
					StartX += 50;


					//Start einer Serie
                    ElementTrace nexttimestamp2 = null;
                    // nexttimestamp2 has the same role as nexttimestamp: it is the first trace of
                    // Wettkampf[endIndex], found only when endIndex + 1 is below the count.
                    if (endIndex + 1 < Wettkampf.Count)
                    	nexttimestamp2 = Wettkampf[endIndex].FirstOrDefault();

                    //Trefferbilder mit Auswertungen
					double sum = 0;
					int value = 0;
					double scale = 0;
					// The row accumulators are reset for each row, as in the Probe group.
					ElementTrace sums = new ElementTrace(first.Time, 0, 0, Color.Green, false, 0);
					float maxY = 0;
					int Diffs = 0;
                    for (int j = startIndex; j <= endIndex; j++)
                    {
                    	// The same precondition applies: each Wettkampf series needs a trace with
                    	// Result other than -1.
                    	ElementTrace min = linelist[j - startIndex].Where(n => n.Result != -1).First();
                    	
                        double _duration=0;
			            if (j + 1 <= endIndex) 
			            {
			                ElementTrace firstno = linelist[j + 1 - startIndex].FirstOrDefault();
			                if (firstno != null) 
			                {
			                    ElementTrace lastno = linelist[j - startIndex].LastOrDefault();
			                    if (lastno != null)
			                        _duration = firstno.Time.Subtract(lastno.Time).TotalMilliseconds;
			                }
			            }
                        if ((j == endIndex) && (nexttimestamp2!=null))
                        {
			                ElementTrace lastno = linelist[j - startIndex].LastOrDefault();
			                if (lastno != null)
	                        	_duration = nexttimestamp2.Time.Subtract(lastno.Time).TotalMilliseconds;
                        }
                        //Targets with shoot
                        img = trefferbildProvider.CreatePrintTarget(new List<ElementTrace>() { min }, 45, 45, mTargetTyp, mKaliber, mCfg);
                        // Series images, pause bars and scores follow the Probe layout, except
                        // that the score is centred under the image.
                        e.Graphics.DrawImage(img, StartX, StartY, img.Width, img.Height);
                        //Zeitliche Markierung im farbe
                        if ((int)Math.Round(_duration,0) > 120000)
                        {
                            Pen pen=new Pen(Brushes.Red);
                            pen.DashPattern = new float[] {1.0F, 1.0F};
                            pen.Width = 5;
                            int strich=48;
                            e.Graphics.DrawLine(pen, StartX+strich, StartY, StartX+strich, StartY+strich);
                        }
                        else if ((int)Math.Round(_duration,0) > 60000)
                        {
                            Pen pen=new Pen(Brushes.Green);
                            pen.DashPattern = new float[] {1.0F, 1.0F};
                            pen.Width = 5;
                            int strich=48;
                            e.Graphics.DrawLine(pen, StartX+strich, StartY, StartX+strich, StartY+strich);
                        }
                        //Schusswerte 

                        scale=min.AnlagenShot!=null?min.AnlagenShot.Result:CalcProvider.getSchusswert(new PointF((float)min.X, (float)min.Y), mTargetTyp, mKaliber);
                        text = string.Format("{0:F1}", scale);
                        if (scale > 10.1)
                            text += "*";
                        measureString = e.Graphics.MeasureString(text, headerfont2);
                        // The text is centred in the box: for a 45-wide image and 20-wide text,
                        // the left edge is StartX + 22.5 - 10 = StartX + 12.5.
                        e.Graphics.DrawString(text, headerfont2, Brushes.Black, (float)(StartX+((double)img.Width/2)-(measureString.Width/2)),
                            (StartY + img.Height) + 5);
                        e.Graphics.DrawRectangle(Pens.Black, StartX, StartY + img.Height + 5, img.Width, measureString.Height);

                        //Überschrift der Schusswerte
                        if (j == startIndex)
                        {
                            text = mLangProvider.GetText("Text311");
                            measureString = e.Graphics.MeasureString(text, headerfont2);
                            e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX - 50, StartY + img.Height + 5);
                            e.Graphics.DrawRectangle(Pens.Black, StartX - 50, StartY + img.Height + 5, img.Width, measureString.Height);
                        }
                        	
                        // Null series, and series with no valid trace, are dropped from the list
                        // given to the value drawers, so that list can be shorter than linelist.
                        if (!tested)
                         	maxY=DrawElridexValues(e, measureString, (from n in linelist.Where(n => n != null)
                                    select n.FirstOrDefault(m=>(m.Result != -1))).Where(n => (n != null)).ToList(),
                                   j, startIndex, StartX, img, StartY, headerfont2);
                        else
                        	maxY=DrawValues(e, measureString, (from n in linelist.Where(n => n != null)
                                    select n.FirstOrDefault(m=>(m.Result != -1))).Where(n => (n != null)).ToList(),
                                   j, startIndex, StartX, img, StartY, headerfont2);
                       
                        sums.Result += scale;
                        sums.Phase1Pendelwert += min.Phase1Pendelwert;
                        sums.Phase1Speed += min.Phase1Speed;
                        sums.Phase2Halteflaeche += min.Phase2Halteflaeche;
                        sums.Phase2Halteflaeche200 += min.Phase2Halteflaeche200;
                        sums.Phase2Speed += min.Phase2Speed;
                        sums.Phase2ShotDistance += min.Phase2ShotDistance;
                        sums.Phase2DeepPoint += (min.Phase2DeepPoint*-1);
                        sums.Phase3Halteflaeche += min.Phase3Halteflaeche;
                        sums.Phase3ShotDistance += min.Phase3ShotDistance;
						if (min.AllgemRythmus == 0)
							Diffs++;
                        sums.AllgemRythmus += min.AllgemRythmus;        
                        
                        sum += scale;
                        value += (int)scale;
                        StartX += img.Width + Imgdistance;
                    }

                    // The same padding of empty slots applies as for a short Probe row.
                    if (islast)
                    {
	                    for(int i2 = endIndex + 1; i2 <= startIndex+9; i2++)
	                    {
	                        StartX += img.Width + Imgdistance;
	                    }
	                }

					//Diagramm
	                //Trefferbild Diagramm
                    List<ElementTrace> mins = (from n in linelist.Where(n => n != null) 
                           select n.FirstOrDefault(m => (m.Result != -1))).Where(n => (n != null)).ToList();
                    // The group target and middle point use the same filtered list. startIndex and
                    // endIndex then move on by ten, as in the Probe group.
                    img = trefferbildProvider.CreatePrintTarget(mins, 45, 45, mTargetTyp, mKaliber, mCfg);
					startIndex=endIndex+1;
					endIndex = startIndex + 9;
                    e.Graphics.DrawImage(img, StartX, StartY, img.Width, img.Height);
                    double pp = 0;
					ConvexhullPoint Middlepoint = CalcMiddlePoint(mins, ref pp);
					// The sign of Y is flipped for the match group before printing, as for the
					// Probe group.
					Middlepoint.y*=-1;
					// The sign is built into the format string, so 2.0 prints as "X= +2.0" and
					// -0.4 as "X= -0.4".
					text=string.Format("X= "+(Middlepoint.x>=0?"+":"")+"{0:F1}", Middlepoint.x);
			        measureString = e.Graphics.MeasureString(text, headerfont2);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX + 45+3,
                        StartY);
                        
                    text=string.Format("Y= "+(Middlepoint.y>=0?"+":"")+"{0:F1}", Middlepoint.y);
                    e.Graphics.DrawString(text, headerfont2, Brushes.Black, StartX + 45+3, 
                        (StartY + measureString.Height)); 
					text = string.Format("Ø {0:F1}mm", pp);
            	    e.Graphics.DrawString(text, headerfont2, Brushes.Black, (StartX + 45)+3,
                        (StartY + (measureString.Height * 2)));

                    //Wertung
		            text=string.Format("{0:F1}",sums.Result);
			        // The row total is drawn in bold and right-aligned, as in the Probe group.
			        measureString = e.Graphics.MeasureString(text, sumfont2);
                	e.Graphics.DrawString(text, sumfont2, Brushes.Black, StartX + img.Width - measureString.Width,
                       	(StartY + img.Height) + 5);
                	e.Graphics.DrawRectangle(Pens.Black, StartX, StartY + img.Height + 5, img.Width, measureString.Height);
                        
					if (!tested)
                		DrawSumElridexValues(e, measureString, sums, linelist.Count, 
                           sumfont2, StartX, img, StartY, Diffs);
                        
         			// The row advance and page-break test are the same as in the Probe group.
         			if (StartY + img.Width + imgsize < StartY+maxY+imgsize+45)
                        StartY = StartY+(int)maxY+imgsize+45;
                    else
                        StartY = StartY + img.Width + imgsize;
                    if (StartY + maxY + imgsize + 45> e.MarginBounds.Bottom)
                    {
	       					e.HasMorePages = true;
							// WettkampfIndex stores the next row. When the break comes after the
							// final row there is nothing to resume, so the method continues and
							// finishes.
							WettkampfIndex = i+1;
			               	if (WettkampfIndex < lineCount)
	                    		return e;
                    }
	                
	            }
	            // -1 marks the group done until the indices are reset below.
	            WettkampfIndex = -1;
            }
			
			// All shot rows are now printed. The chart section stays pending only when
			// ActualConfig.PrintStatistik is on, and both indices return to 0 for the next print
			// run.
			mIsShotsPrinted = true;
			//Prüfen ob Statistik notwendig ist?
            mIsChartPrinted = !this.ConfigurationProvider.ActualConfig.PrintStatistik;
            mIsDiaryPrinted = true;
            ProbeIndex = 0;
            WettkampfIndex = 0;
			//More pages if something is left to print
            if (!mIsChartPrinted || !mIsDiaryPrinted)
            {
                // On this path HasMorePages follows PrintStatistik, since the diary flag was just
                // set. It also replaces the true set by a page break on the final Wettkampf row.
                e.HasMorePages = true; 
            }
            else
            {
                e.HasMorePages = false;
            }
            return e;

        }
    }
}
