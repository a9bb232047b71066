/*
 * Renders shooting-target images as System.Drawing bitmaps: a ring target scaled to fit the
 * picture, the shots on it, and optionally the group outline with its smallest enclosing circle.
 * Each public Get… method copies its arguments into instance fields, picks a zoom from the shot
 * spread, and calls CreateTarget or CreateWhiteTarget, which run ReCalcZoom to fill the shared
 * pixel fields (center, scale, ring spacing, shot size, fonts). The DrawShot, DrawStatistikShot
 * and DrawTrefferbildRand helpers then read those fields, so they are only valid after a target
 * has been created in the same call. CreatePrintTarget works out its own local scale and does not
 * use those fields, and ConvertControlToImage turns a WPF element into a System.Drawing image
 * through a PNG stream. Because state lives in fields, one instance must not render two images at
 * the same time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Linq;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Convexhull;
using GALVATRA.ShotAnalyzer.BE.Enums;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Pen = System.Drawing.Pen;
using Image = System.Drawing.Image;
using FontStyle = System.Drawing.FontStyle;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public partial class TrefferBildProvider : BaseProvider
    {
        /// <summary>
        /// Pixel position of the target center inside the bitmap; ReCalcZoom adds mVerschiebung, so
        /// the square target is centered in a non-square image.
        /// </summary>
        private int center_x;
        private int center_y;
        /// <summary>
        /// Pixel spacing between adjacent rings; set by ReCalcZoom only for Luftgewehr10m and
        /// Luftpistole10m, and for any other type it keeps its previous value.
        /// </summary>
        private int distance;
        /// <summary>
        /// Side length in pixels of the square drawing area, the smaller of the image width and
        /// height.
        /// </summary>
        private int image_size;
        /// <summary>
        /// Pixel radius of the inner-ten circle, from Calc.getMaxRadius(-1, …); when it equals
        /// ten_size the target fills that circle instead of outlining it.
        /// </summary>
        private int innerTen_size;
        /// <summary>
        /// Configuration of the current render; DrawShot and DrawTrefferbildRand read ProSchuss and
        /// ProTrefferbild from it, so it has to be set before any shot is drawn.
        /// </summary>
        private Configuration mCfg;
        /// <summary>
        /// Integer value of the Kaliber enum; it sets shot_size in ReCalcZoom and the circle radius
        /// in GetKreisPunkte.
        /// </summary>
        private double mKaliber;
        /// <summary>
        /// Horizontal and vertical click counts from the most recent DrawKlicks call, exposed
        /// through the Klicks property.
        /// </summary>
        private int mKlick_H;
        private int mKlick_V;
        /// <summary>
        /// Clicks per scale step (10, 15, 20 or 0) chosen from the configuration in GetTrefferBild
        /// and used by DrawKlicks.
        /// </summary>
        private int mKlicks;
        /// <summary>
        /// Integer scale factor that turns shot coordinates into pixels; the cast truncates, so
        /// small images or low zooms can reduce it to 0 and collapse the whole drawing to the
        /// center.
        /// </summary>
        private int mmToPixel;

        /// <summary>
        ///   Die Verschiebung der gesamten Darstellung 
        /// </summary>
        /// 
        private System.Drawing.Point mVerschiebung;

        /// <summary>
        ///   die Shotanalyzer versteht nur den Einschusstyp "Mittelpunkt", 
        ///   es gibt aber gründe den Einschußtyp in die BLL zu verlagern
        ///   und versch. Typen (Pistole,Gewehr ...) zu ermöglichen - zB für
        ///   die Trainerzeit
        /// </summary>
        public Target TargetTyp { get; set; }

        /// <summary>
        /// Pixel diameter of a drawn shot circle.
        /// </summary>
        private int shot_size;
        /// <summary>
        /// Pixel radius of the ten ring; every ring radius is ten_size plus a multiple of distance.
        /// </summary>
        private int ten_size;

        /// <summary>
        /// Stores the calculation and smallest-circle providers; the logger and configuration
        /// providers go to BaseProvider.
        /// </summary>
        public TrefferBildProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider,
            CalcProvider calcProvider, SmallestCircleProvider smallestCircleProvider)
            : base(loggerProvider, configurationProvider)
        {
            Calc = calcProvider;
            SmallestCircleProvider = smallestCircleProvider;
        }

        /// <summary>
        /// Supplies ring radii, shot values and sizes for every drawing method.
        /// </summary>
        private CalcProvider Calc { get; set; }
        /// <summary>
        /// Used only by DrawTrefferbildRand to find the smallest circle enclosing the group
        /// outline.
        /// </summary>
        private SmallestCircleProvider SmallestCircleProvider { get; set; }

        /// <summary>
        /// Click correction worked out by the last DrawKlicks call; it only changes when ProSchuss
        /// or ProTrefferbild is set, and otherwise keeps its earlier value.
        /// </summary>
        public Point Klicks
        {
            get
            {
                return new Point(mKlick_H, mKlick_V);
            }
        }

        /// <summary>
        /// Target center in pixels as worked out by the last ReCalcZoom, offset included.
        /// </summary>
        public Point Center
        {
            get
            {
                return new Point(center_x, center_y);
            }
        }

        /// <summary>
        /// Offset that centers the square target area in the image: X is non-zero for wide images
        /// and Y is non-zero for tall ones.
        /// </summary>
        public Point Verschiebung
        {
            get
            {
                return mVerschiebung;
            }
        }

        /// <summary>
        /// font_size and shot_value_font_size start at 12 but ReCalcZoom overwrites both with
        /// distance / 2.
        /// </summary>
        private int font_size = 12;
        /// <summary>
        /// Line width for rings and outlines; ReCalcZoom recomputes it as 0.2 times mmToPixel.
        /// </summary>
        private int pen_width = 1;
        private int shot_value_font_size = 12;

        /// <summary>
        /// Computes every pixel measure from the image size and a zoom value. Example: width 400,
        /// height 300 gives image_size 300, mVerschiebung (50, 0) and center (200, 150); width 300,
        /// height 400 gives mVerschiebung (0, 50) and center (150, 200). Scale is image_size * zoom
        /// / getMaxRadius(1), truncated, so a higher zoom makes the target bigger in pixels.
        /// </summary>
        private void ReCalcZoom(int width, int height, double zoom)
        {
            // Durchmesser wählen
            image_size = height;

            // Verschiebung für die gesamte Bild- und Trefferdarstellung
            mVerschiebung.X = (int)Math.Round((width - height) / 2d);
            // Y is reset here because mVerschiebung is a field and would otherwise keep the value
            // from an earlier portrait-shaped image.
            mVerschiebung.Y = 0;

            // For a tall image the width becomes the square side, and the vertical offset centers
            // it instead.
            if (width < height)
            {
                image_size = width;
                mVerschiebung.X = 0;
                mVerschiebung.Y = (int)Math.Round((height - width) / 2d);
            }

            // Radius of ring 1 for the current TargetTyp; dividing by it makes zoom a fraction of
            // the outermost ring.
            Double rtzoom = Calc.getMaxRadius(1, TargetTyp);
            // A zero-sized image leaves center, scale and ring sizes at their previous values
            // instead of dividing work down to zero.
            if (image_size == 0)
            {
                return;
            }

            center_x = (int)Math.Round((image_size / 2d + mVerschiebung.X));    // Pixel
            center_y = (int)Math.Round((image_size / 2d + mVerschiebung.Y));    // Pixel

            // Example: image_size 250, zoom 8 and a getMaxRadius(1) of 500 give (int)(250 * 0.016)
            // = 4.
            mmToPixel = (int)(image_size * (zoom / rtzoom)); // mm

            // Berechnung der durchschnittlichen Einschussdurchmesser
            shot_size = (int)((mmToPixel) * (mKaliber / 10d));

            // Ring spacing is 2.5 scale units for the rifle target and 8 for the pistol target;
            // for example, a scale of 4 gives spacings of 10 and 32 pixels.
            if (TargetTyp == Target.Luftgewehr10m)
            {
                distance = (int)(2.5 * mmToPixel);
            }
            else if (TargetTyp == Target.Luftpistole10m)
            {
                distance = 8 * mmToPixel;
            }

            // Both radii divide a getMaxRadius value by 10, scale it, truncate, then halve with
            // integer division, so odd pixel diameters round down.
            innerTen_size = ((int)(Calc.getMaxRadius(-1, TargetTyp) / 10d * mmToPixel) / 2);

            ten_size = ((int)(Calc.getMaxRadius(10, TargetTyp) / 10d * mmToPixel) / 2);

            // For a scale below 5 this truncates to 0.
            pen_width = (int)(0.2 * mmToPixel);

            // Ring labels and shot numbers both get half the ring spacing, so text scales with the
            // target; a spacing of 1 gives size 0, and the label loops skip drawing then.
            shot_value_font_size = font_size = distance / 2;
        }

        /// <summary>
        /// Pre-computes the pixel fields for a 250×250 image at zoom 8, using whatever TargetTyp is
        /// already set.
        /// </summary>
        public void Init(Target typ)
        {
            ReCalcZoom(250, 250, 8d);
        }

        /// <summary>
        /// Set by GetTrefferBild from the first shot and read by CreateTarget; when false, a gray
        /// corner triangle is drawn.
        /// </summary>
        private bool ismatch;
        /// <summary>
        /// Draws the colored target: light gray background, a black disk behind the black rings,
        /// white or black ring outlines and ring numbers on four axes. blackrings is 6 for the
        /// rifle and 3 for the pistol; unknown types keep the default of 6.
        /// </summary>
        private void CreateTarget(System.Drawing.Graphics g, int width, int height, double zoom)
        {
            // Has to run first because every coordinate below reads the fields it sets.
            ReCalcZoom(width, height, zoom); // Berechnung der benötigten Daten

            // Darstellung auf AntiAlias setzen
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Hintergrund des Bildes ausfüllen
            g.FillRectangle(Brushes.LightGray, 0, 0, width, height);

            int blackrings = 6;
            switch (TargetTyp)
            {
                case Target.Luftgewehr10m:
                    blackrings = 6;
                    break;
                case Target.Luftpistole10m:
                    blackrings = 3;
                    // The pistol target's zoom is capped at 40 and the fields are recomputed, so a
                    // large pistol zoom cannot push the rings past the image.
                    if (zoom > 40)
                    {
                        zoom = 40;
                        ReCalcZoom(width, height, zoom); // Berechnung der benötigten Daten
                    }
                    break;
            }

            // Für den Hintergrund (Schwarzer Teil) benötigtes Rechteck berechnen
            g.FillEllipse(Brushes.Black,
                center_x - (blackrings * distance) - (ten_size),
                center_y - (blackrings * distance) - (ten_size),
                (blackrings * distance * 2) + (ten_size * 2),
                (blackrings * distance * 2) + (ten_size * 2));

            // The inner ten is a filled white dot when its truncated radius matches the ten ring,
            // and an outline otherwise.
            if (innerTen_size == ten_size)
                g.FillEllipse(Brushes.White,
                    center_x - innerTen_size,
                    center_y - innerTen_size,
                    innerTen_size * 2,
                    innerTen_size * 2);
            else
                g.DrawEllipse(new Pen(Color.White, pen_width),
                    center_x - innerTen_size,
                    center_y - innerTen_size,
                    innerTen_size * 2,
                    innerTen_size * 2);

            g.DrawEllipse(new Pen(Color.White, (float)pen_width),
                center_x - ten_size,
                center_y - ten_size,
                ten_size * 2,
                ten_size * 2);

            // Ringe malen
            int currentRingNumber = 9;
            // Pens start white (drawn over the black disk) and switch to black once the ring
            // number drops below 11 - blackrings; they then stay black for the rest of the loop.
            var currentscheibenpen = new Pen(Color.White, pen_width);
            // Ring i has radius ten_size + i * distance, for rings 9 down to 1. With blackrings 6,
            // rings 9–5 are white and 4–1 black; ring 4 lies exactly on the black disk's edge.
            for (int i = 1; i < 10; i++)
            {
                if (currentRingNumber < 10 - (blackrings - 1))
                {
                    currentscheibenpen = new Pen(Color.Black, pen_width);
                }
                g.DrawEllipse(currentscheibenpen,
                    center_x - (i * distance) - (ten_size),
                    center_y - (i * distance) - (ten_size),
                    (i * distance * 2) + (ten_size * 2),
                    (i * distance * 2) + (ten_size * 2));
                currentRingNumber--;
            }

            // Ringe beschriften
            if (font_size > 0)
            {
                // Labels go from 8 down to 1, each placed halfway between ring i-1 and ring i at
                // (i - 0.5) * distance + ten_size from the center.
                currentRingNumber = 8;
                Brush brush = Brushes.White;
                for (int i = 2; i < 10; i++)
                {
                    // Text turns black below 10 - blackrings: with 6 black rings, labels 8–4 are
                    // white and 3–1 black; with 3, labels 8–7 are white and 6–1 black.
                    if (currentRingNumber < 10 - blackrings)
                    {
                        brush = Brushes.Black;
                    }
                    // The measured text size is used to center each label on its point; the small
                    // constants shift it by one or two pixels.
                    var size = g.MeasureString(currentRingNumber.ToString(), new System.Drawing.Font("Arial", font_size));
                    // The four DrawString calls put the same number left, right, above and below
                    // the center.
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (float)(center_x - ((i - 1 + 0.5) * distance) - size.Width / 2 + 2 - ten_size),
                        (center_y) - size.Height / 2 + 1);
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (float)(center_x + ((i - 1 + 0.5) * distance) - size.Width / 2 + 1 + ten_size),
                        (center_y) - size.Height / 2 + 1);
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (center_x) - size.Width / 2 + 2,
                        (float)((center_y - ((i - 1 + 0.5) * distance) - size.Height / 2) - ten_size));
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (center_x) - size.Width / 2 + 2,
                        (float)((center_y + ((i - 1 + 0.5) * distance) - size.Height / 2 + 1) + ten_size));

                    currentRingNumber--;
                }
            }

            // The triangle's corner points are all derived from width, so its height also depends
            // on the width rather than the height.
            if (!ismatch)
            {
                PointF[] points = new PointF[3];
                points[0] = new PointF(width - (width / 3), -2);
                points[1] = new PointF(width, (width / 3));
                points[2] = new PointF(width, -2);

                g.FillPolygon(Brushes.DarkGray, points);
            }
        }

        /// <summary>
        /// Same ring geometry as CreateTarget, but on a white background with a black frame, and
        /// with all rings, the inner ten and labels in black. There is no corner triangle. The
        /// pistol zoom cap of 40 applies here as well.
        /// </summary>
        private void CreateWhiteTarget(System.Drawing.Graphics g, int width, int height, double zoom)
        {
            ReCalcZoom(width, height, zoom); // Berechnung der benötigten Daten

            // Darstellung auf AntiAlias setzen
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(Brushes.White, 0, 0, width, height);

            // blackrings only affects the size of the white disk and the color checks below, which
            // choose black in both branches.
            var blackrings = 6;

            switch (TargetTyp)
            {
                case Target.Luftgewehr10m:
                    blackrings = 6;
                    break;
                case Target.Luftpistole10m:
                    blackrings = 3;
                    if (zoom > 40)
                    {
                        zoom = 40;
                        ReCalcZoom(width, height, zoom); // Berechnung der benötigten Daten
                    }
                    break;
            }

            // Für den Hintergrund benötigtes Rechteck berechnen
            g.FillEllipse(Brushes.White,
                center_x - (blackrings * distance) - (ten_size),
                center_y - (blackrings * distance) - (ten_size),
                (blackrings * distance * 2) + (ten_size * 2),
                (blackrings * distance * 2) + (ten_size * 2));


            // Rahmen malen
            g.DrawRectangle(new Pen(Color.Black, pen_width), 0, 0, width - 1, height - 1);

            // A filled black dot when the inner ten matches the ten ring, otherwise a black
            // outline.
            if (innerTen_size == ten_size)
                g.FillEllipse(Brushes.Black,
                    center_x - innerTen_size,
                    center_y - innerTen_size,
                    innerTen_size * 2,
                    innerTen_size * 2);
            else
                g.DrawEllipse(new Pen(Color.Black, pen_width),
                    center_x - innerTen_size,
                    center_y - innerTen_size,
                    innerTen_size * 2,
                    innerTen_size * 2);

            g.DrawEllipse(new Pen(Color.Black, pen_width),
                center_x - ten_size,
                center_y - ten_size,
                ten_size * 2,
                ten_size * 2);

            // Ringe malen
            int currentRingNumber = 9;
            // Every ring uses a black pen, so the ring-number check inside the loop picks the same
            // color.
            var currentscheibenpen = new Pen(Color.Black, pen_width);
            for (int i = 1; i < 10; i++)
            {
                if (currentRingNumber < 10 - (blackrings - 1))
                {
                    currentscheibenpen = new Pen(Color.Black, pen_width);
                }
                g.DrawEllipse(currentscheibenpen,
                    center_x - (i * distance) - ten_size,
                    center_y - (i * distance) - ten_size,
                    (i * distance * 2) + (ten_size * 2),
                    (i * distance * 2) + (ten_size * 2));
                currentRingNumber--;
            }

            // Ringe beschriften
            if (font_size > 0)
            {
                // Label positions are the same as in CreateTarget: four copies of numbers 8 to 1,
                // midway between ring outlines.
                currentRingNumber = 8;
                Brush brush = Brushes.Black;
                for (int i = 2; i < 10; i++)
                {
                    if (currentRingNumber < 10 - blackrings)
                    {
                        brush = Brushes.Black;
                    }
                    // Each label number gets a new font for measuring and for each of its four
                    // draws.
                    var size = g.MeasureString(currentRingNumber.ToString(), new System.Drawing.Font("Arial", font_size));
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (float)(center_x - ((i - 1 + 0.5) * distance) - size.Width / 2 + 2 - ten_size),
                        (center_y) - size.Height / 2 + 1);
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (float)(center_x + ((i - 1 + 0.5) * distance) - size.Width / 2 + 1 + ten_size),
                        (center_y) - size.Height / 2 + 1);
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (center_x) - size.Width / 2 + 2,
                        (float)((center_y - ((i - 1 + 0.5) * distance) - size.Height / 2) - ten_size));
                    g.DrawString(currentRingNumber.ToString(),
                        new Font("Arial", font_size),
                        brush,
                        (center_x) - size.Width / 2 + 2,
                        (float)((center_y + ((i - 1 + 0.5) * distance) - size.Height / 2 + 1) + ten_size));

                    currentRingNumber--;
                }
            }
        }

        /// <summary>
        ///   Die Treffer zeichnen
        /// </summary>
        /// <param name="g"></param>
        /// <param name="shots"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        private void DrawTreffer(Graphics g, List<ElementTrace> shots, int vonTreffer, int aktTreffer)
        {
            // Draws every shot numbered vonTreffer + index, leaving out the one equal to
            // aktTreffer and drawing it last so it lies on top. If no shot matches aktTreffer,
            // currentAktTrefferNr stays 0 and shot 0 is drawn again as the highlighted one.
            const int alpha = 255;
            int i = 0;
            int currentAktTrefferNr = 0;
            if (shots != null && shots.Count > 0)
            {
                foreach (var et in shots)
                {
                    // Only the shot whose running number matches aktTreffer is held back; all
                    // others are drawn in list order.
                    if ((vonTreffer + i) != aktTreffer)
                    {
                        DrawShot(et, g, alpha, vonTreffer + i, aktTreffer);
                    }
                    else
                    {
                        currentAktTrefferNr = i;
                    }

                    i++;
                }

                // Because this draw comes last, a ProSchuss DrawKlicks call for the highlighted
                // shot is also the last one, so Klicks ends up reflecting it.
                DrawShot(shots[currentAktTrefferNr], g, alpha, aktTreffer, aktTreffer); //der letzte muss zum schluss gezeichnet werden, damt es "ueber" den anderen liegt.
            }
        }

        /// <summary>
        ///   Die Treffer zeichnen
        ///   ganz ohne schnickschnack... nur die shots - zu name des controls kommen
        /// </summary>
        /// <param name="g"></param>
        /// <param name="shots"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        private void DrawWhiteTreffer(Graphics g, List<ElementTrace> shots, int vonTreffer, int aktTreffer)
        {
            // Same order rule as the other DrawTreffer overload but uses the four-argument
            // DrawShot, which grays out the non-current shots and draws thicker outlines.
            int i = 0;
            int currentAktTrefferNr = 0;
            if (shots != null && shots.Count > 0)
            {
                foreach (var et in shots)
                {
                    if ((vonTreffer + i) != aktTreffer)
                    {
                        DrawShot(et, g, vonTreffer + i, aktTreffer);
                    }
                    else
                    {
                        currentAktTrefferNr = i;
                    }

                    i++;
                }

                // Drawn last so it sits on top; with no match, index 0 is redrawn with the
                // highlight colors.
                DrawShot(shots[currentAktTrefferNr], g, aktTreffer, aktTreffer); //der letzte muss zum schluss gezeichnet werden, damt es "ueber" den anderen liegt.
            }
        }

        /// <summary>
        /// Draws statistic shots as fixed 10-pixel circles in mid-gray (RGB 128), numbering them
        /// from startShotPos. The shot at aktShotPos is drawn last, in blue when draw_act_shot is
        /// set and in gray otherwise. If aktShotPos is outside the range, no extra draw happens.
        /// </summary>
        private void DrawStatistikTreffer(Graphics g, List<ElementTrace> shots, int startShotPos, int aktShotPos, bool draw_act_shot)
        {
            if (shots != null && shots.Count > 0)
            {
                ElementTrace actShotET = null;
                int color_code = 128;
                int i = startShotPos;
                foreach (var et in shots)
                {
                    // i counts from startShotPos, so aktShotPos is an absolute number and not a
                    // list index.
                    if (i != aktShotPos)
                    {
                        DrawStatistikShot(et, g, System.Drawing.Color.FromArgb(255, color_code, color_code, color_code));
                    }
                    else
                    {
                        actShotET = et;
                    }
                    i++;
                }
                // actShotET is only set when aktShotPos falls within startShotPos to startShotPos
                // + Count - 1.
                if (actShotET != null)
                {
                    if (draw_act_shot)
                    {
                        DrawStatistikShot(actShotET, g, System.Drawing.Color.Blue);
                    }
                    else
                    {
                        DrawStatistikShot(actShotET, g, System.Drawing.Color.FromArgb(255, color_code, color_code, color_code));
                    }
                }
            }
        }

        /// <summary>
        /// Die Treffer ohne Trefferreihenfolge und eingabedaten zeichnen
        /// </summary>
        /// <param name="g"></param>
        /// <param name="shot"></param>
        private void DrawTreffer(Graphics g, ElementTrace shot)
        {
            // Draws one shot colored by its value, with no number and no click calculation; null
            // draws nothing.
            if (shot != null)
            {
                DrawShot(shot, g);
            }
        }



        /// <summary>
        /// Draws one shot at its pixel position with the given alpha. Only the highlighted shot is
        /// colored: red at 10 or more, yellow at 9 or more, blue below. All others are white. A
        /// non-null AnlagenShot decides both the color and the position instead of the shot's own
        /// values.
        /// </summary>
        private void DrawShot(ElementTrace et, Graphics g, int alpha, int TrefferNr, int aktTrefferNr)
        {
            // The AnlagenShot check below runs after the shot's own value check, so its result
            // overrides the color.
            Color brushcolor = Color.White;
            //Bunte Darstellung
            if (aktTrefferNr == TrefferNr) //nur den gerade gewaehlten ShotET die farbe zeichnen.
            {


                if (et.Result >= 10)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Red);
                }
                else if (et.Result >= 9)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Yellow);
                }
                else
                {
                    brushcolor = Color.FromArgb(alpha, Color.Blue);
                }
                if (et.AnlagenShot != null)
                {
                    if (et.AnlagenShot.Result >= 10)
                    {
                        brushcolor = Color.FromArgb(alpha, Color.Red);
                    }
                    else if (et.AnlagenShot.Result >= 9)
                    {
                        brushcolor = Color.FromArgb(alpha, Color.Yellow);
                    }
                    else
                    {
                        brushcolor = Color.FromArgb(alpha, Color.Blue);
                    }
                }

            }
            else
            {
                brushcolor = Color.FromArgb(alpha, Color.White); //Andere Schuesse Weiß
            }

            //Schussnummer anzeigen
            SizeF size = new SizeF(0, 0);

            // When the font size is 0 or less, size stays 0×0 and the Width check below suppresses
            // the number.
            if (shot_value_font_size > 0)
            {
                size = g.MeasureString(String.Format("{0}", TrefferNr),
                    new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold));
            }

            // AnlagenShot coordinates are used directly; otherwise the shot's X/Y plus its
            // ManuellVerschiebung are used.
            if (et.AnlagenShot != null)
            {
                AnlagenShot aShot = et.AnlagenShot;

                // Coordinates are scaled by mmToPixel around the center, then moved by half
                // shot_size so the circle is centered on the point.
                float x = (float)(center_x + (aShot.X) * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + (aShot.Y) * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);
                g.DrawEllipse(Pens.Black, x, y, shot_size, shot_size);

                //Schussnummer schreiben
                if (size.Width != 0)
                {
                    // The label is centered on the shot center; subtracting 4 from the height
                    // moves the text 2 pixels down.
                    x = (float)(center_x + (aShot.X) * mmToPixel);
                    y = (float)(center_y + (aShot.Y) * mmToPixel);
                    g.DrawString(String.Format("{0}", TrefferNr),
                        new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold),
                               new SolidBrush(Color.FromArgb(alpha, Color.Black)),
                               (float)(x - (size.Width) / 2),
                               (float)(y - ((size.Height - 4) / 2)));
                }

                // DrawKlicks only updates mKlick_H/mKlick_V and draws nothing, so every ProSchuss
                // shot overwrites the previous click values.
                if (mCfg.ProSchuss)
                {
                    this.DrawKlicks(g, aShot.X, aShot.Y);
                }
            }
            else
            {
                float x = (float)(center_x + (et.X + et.ManuellVerschiebung.X) * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + (et.Y + et.ManuellVerschiebung.Y) * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);

                g.DrawEllipse(Pens.Black, x, y, shot_size, shot_size);

                //Schussnummer schreiben
                if (size.Width != 0)
                {
                    x = (float)(center_x + (et.X + et.ManuellVerschiebung.X) * mmToPixel);
                    y = (float)(center_y + (et.Y + et.ManuellVerschiebung.Y) * mmToPixel);
                    g.DrawString(String.Format("{0}", TrefferNr),
                        new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold),
                               new SolidBrush(Color.FromArgb(alpha, Color.Black)),
                               (float)(x - (size.Width) / 2),
                               (float)(y - ((size.Height - 4) / 2)));
                }

                // Here the clicks use et.X/et.Y without ManuellVerschiebung, even though the
                // circle is drawn with it.
                if (mCfg.ProSchuss)
                {
                    this.DrawKlicks(g, et.X, et.Y);
                }
            }
        }

        /// <summary>
        /// Same coloring as the five-argument overload with full opacity. The non-highlighted shots
        /// are light gray, outlines are 2 pixels wide, and without an AnlagenShot the position is
        /// plain et.X/et.Y without ManuellVerschiebung.
        /// </summary>
        private void DrawShot(ElementTrace et, Graphics g, int TrefferNr, int aktTrefferNr)
        {
            int alpha = 255;
            Color brushcolor = Color.White;
            //Bunte Darstellung
            if (aktTrefferNr == TrefferNr) //nur den gerade gewaehlten ShotET die farbe zeichnen.
            {
                if (et.Result >= 10)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Red);
                }
                else if (et.Result >= 9)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Yellow);
                }
                else
                {
                    brushcolor = Color.FromArgb(alpha, Color.Blue);
                }
                if (et.AnlagenShot != null)
                {
                    if (et.AnlagenShot.Result >= 10)
                    {
                        brushcolor = Color.FromArgb(alpha, Color.Red);
                    }
                    else if (et.AnlagenShot.Result >= 9)
                    {
                        brushcolor = Color.FromArgb(alpha, Color.Yellow);
                    }
                    else
                    {
                        brushcolor = Color.FromArgb(alpha, Color.Blue);
                    }
                }

            }
            else
            {
                // Light gray stands out against the white target drawn by CreateWhiteTarget.
                brushcolor = Color.FromArgb(alpha, Color.LightGray); //Andere Schuesse grau ohne farbe
            }

            //Schussnummer anzeigen
            SizeF size = new SizeF(0, 0);

            if (shot_value_font_size > 0)
            {
                size = g.MeasureString(String.Format("{0}", TrefferNr),
                    new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold));
            }

            if (et.AnlagenShot != null)
            {
                AnlagenShot aShot = et.AnlagenShot;

                float x = (float)(center_x + (aShot.X) * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + (aShot.Y) * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);
                // The 2-pixel outline does not scale with zoom, unlike pen_width.
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, shot_size, shot_size);

                //Schussnummer schreiben
                if (size.Width != 0)
                {
                    x = (float)(center_x + (aShot.X) * mmToPixel);
                    y = (float)(center_y + (aShot.Y) * mmToPixel);
                    g.DrawString(String.Format("{0}", TrefferNr),
                        new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold),
                               new SolidBrush(Color.FromArgb(255, Color.Black)),
                               (float)(x - (size.Width) / 2),
                               (float)(y - ((size.Height - 4) / 2)));
                }

                if (mCfg.ProSchuss)
                {
                    this.DrawKlicks(g, aShot.X, aShot.Y);
                }
            }
            else
            {
                // ManuellVerschiebung is not added in this overload.
                float x = (float)(center_x + et.X * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + et.Y * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, shot_size, shot_size);

                //Schussnummer schreiben
                if (size.Width != 0)
                {
                    x = (float)(center_x + et.X * mmToPixel);
                    y = (float)(center_y + et.Y * mmToPixel);
                    g.DrawString(String.Format("{0}", TrefferNr),
                        new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold),
                               new SolidBrush(Color.FromArgb(255, Color.Black)),
                               (float)(x - (size.Width) / 2),
                               (float)(y - ((size.Height - 4) / 2)));
                }

                // Clicks are recomputed from the same unshifted coordinates that are drawn.
                if (mCfg.ProSchuss)
                {
                    DrawKlicks(g, et.X, et.Y);
                }
            }
        }

        /// <summary>
        /// Draws one shot always in its value color (red from 10, yellow from 9, blue below) and
        /// writes its value with one decimal instead of its number. The AnlagenShot result and
        /// position take precedence when present.
        /// </summary>
        private void DrawShotWithResult(ElementTrace et, Graphics g)
        {
            const int alpha = 255;
            Color brushcolor = Color.White;
            //Bunte Darstellung
            if (et.Result >= 10)
            {
                brushcolor = Color.FromArgb(alpha, Color.Red);
            }
            else if (et.Result >= 9)
            {
                brushcolor = Color.FromArgb(alpha, Color.Yellow);
            }
            else
            {
                brushcolor = Color.FromArgb(alpha, Color.Blue);
            }
            if (et.AnlagenShot != null)
            {
                if (et.AnlagenShot.Result >= 10)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Red);
                }
                else if (et.AnlagenShot.Result >= 9)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Yellow);
                }
                else
                {
                    brushcolor = Color.FromArgb(alpha, Color.Blue);
                }
            }

            //Schusswert anzeigen
            SizeF size = new SizeF(0, 0);

            if (shot_value_font_size > 0)
            {
                // The text measured here has to be the same value drawn below, so the AnlagenShot
                // choice is repeated in both places.
                size = g.MeasureString(String.Format("{0:0.0}", et.AnlagenShot != null ? et.AnlagenShot.Result : et.Result),
                    new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold));
            }

            // The result string uses the current culture, so the decimal separator follows the
            // machine's locale.
            if (et.AnlagenShot != null)
            {
                AnlagenShot aShot = et.AnlagenShot;

                float x = (float)(center_x + (aShot.X) * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + (aShot.Y) * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, shot_size, shot_size);

                //Schusswert schreiben
                if (size.Width != 0)
                {
                    x = (float)(center_x + (aShot.X) * mmToPixel);
                    y = (float)(center_y + (aShot.Y) * mmToPixel);
                    // Label centering is the same as for shot numbers: centered horizontally and
                    // moved 2 pixels down.
                    g.DrawString(String.Format("{0:0.0}", et.AnlagenShot.Result),
                        new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold),
                               new SolidBrush(Color.FromArgb(alpha, Color.Black)),
                               (float)(x - (size.Width) / 2),
                               (float)(y - ((size.Height - 4) / 2)));
                }
            }
            else
            {
                float x = (float)(center_x + et.X * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + et.Y * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);

                g.DrawEllipse(new Pen(Color.Black, 2), x, y, shot_size, shot_size);

                //Schusswert schreiben
                if (size.Width != 0)
                {
                    x = (float)(center_x + et.X * mmToPixel);
                    y = (float)(center_y + et.Y * mmToPixel);
                    g.DrawString(String.Format("{0:0.0}", et.Result),
                        new System.Drawing.Font("Arial", shot_value_font_size, FontStyle.Bold),
                               new SolidBrush(Color.FromArgb(alpha, Color.Black)),
                               (float)(x - (size.Width) / 2),
                               (float)(y - ((size.Height - 4) / 2)));
                }
            }
        }

        /// <summary>
        /// Fills one shot in its value color with a 2-pixel black outline; there is no label and no
        /// click update.
        /// </summary>
        private void DrawShot(ElementTrace et, Graphics g)
        {
            const int alpha = 255;
            Color brushcolor = Color.White;
            //Bunte Darstellung
            if (et.Result >= 10)
            {
                brushcolor = Color.FromArgb(alpha, Color.Red);
            }
            else if (et.Result >= 9)
            {
                brushcolor = Color.FromArgb(alpha, Color.Yellow);
            }
            else
            {
                brushcolor = Color.FromArgb(alpha, Color.Blue);
            }
            if (et.AnlagenShot != null)
            {
                if (et.AnlagenShot.Result >= 10)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Red);
                }
                else if (et.AnlagenShot.Result >= 9)
                {
                    brushcolor = Color.FromArgb(alpha, Color.Yellow);
                }
                else
                {
                    brushcolor = Color.FromArgb(alpha, Color.Blue);
                }
            }

            // The AnlagenShot position replaces X/Y when present; ManuellVerschiebung is not used.
            if (et.AnlagenShot != null)
            {
                AnlagenShot aShot = et.AnlagenShot;

                float x = (float)(center_x + (aShot.X) * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + (aShot.Y) * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, shot_size, shot_size);
            }
            else
            {
                float x = (float)(center_x + et.X * mmToPixel - shot_size / 2d);
                float y = (float)(center_y + et.Y * mmToPixel - shot_size / 2d);
                g.FillEllipse(new SolidBrush(brushcolor), x, y, shot_size, shot_size);
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, shot_size, shot_size);
            }
        }

        /// <summary>
        /// Draws a shot as a circle of a fixed 10-pixel diameter, whatever the zoom or caliber,
        /// centered on its scaled position.
        /// </summary>
        private void DrawStatistikShot(ElementTrace et, Graphics g, System.Drawing.Color fillcolor)
        {
            if (et.AnlagenShot != null)
            {
                AnlagenShot aShot = et.AnlagenShot;

                // The 5-pixel offset is half of the fixed diameter, which centers the circle on
                // the point.
                float x = (float)(center_x + aShot.X * mmToPixel - 5);
                float y = (float)(center_y + aShot.Y * mmToPixel - 5);
                g.FillEllipse(new SolidBrush(fillcolor), x, y, 10, 10);
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, 10, 10);
            }
            else
            {
                float x = (float)(center_x + et.X * mmToPixel - 5);
                float y = (float)(center_y + et.Y * mmToPixel - 5);
                g.FillEllipse(new SolidBrush(fillcolor), x, y, 10, 10);
                g.DrawEllipse(new Pen(Color.Black, 2), x, y, 10, 10);
            }
        }

        /// <summary>
        ///   Trefferchbild malen
        /// </summary>
        /// <param name="g"></param>
        /// <param name="hullpoints"></param>
        /// <param name="mittelPt"></param>
        private void DrawTrefferbildRand(Graphics g, ConvexhullPoint[] hullpoints, PointF mittelPt)
        {
            // Draws the group outline: the convex hull in lime green, a cross at the mean point, a
            // salmon smallest enclosing circle, and a gray corner label showing two numbers. Hull
            // and mean coordinates are scaled by mmToPixel and offset from the center. hullpoints
            // must not be empty for DrawPolygon.
            float x;
            float y;

            //Zeichner des Trefferbildes
            int i = 0;
            // Each hull point becomes a pixel point in the same order as the array, so the polygon
            // follows the hull order.
            PointF[] points = new PointF[hullpoints.Length];
            foreach (ConvexhullPoint punkt in hullpoints)
            {
                x = (float)(center_x + punkt.x * mmToPixel + mVerschiebung.X);
                y = (float)(center_y + punkt.y * mmToPixel + mVerschiebung.Y);
                points[i] = new PointF(x, y);
                i++;
            }

            // The outline uses pen_width, so its thickness grows with zoom.
            g.DrawPolygon(new Pen(Brushes.LimeGreen, pen_width), points);

            double max_y;
            double max_x;

            max_y = 0;
            max_x = 0;

            // Walks each consecutive pair of hull points. max_y adds trapezoid terms (x difference
            // times average y), and max_x keeps the largest distance from any point to mittelPt,
            // leaving out the last point.
            for (int j = 0; j < hullpoints.Length - 1; j++)
            {
                // X - Wert ermitteln
                var fc2 = hullpoints[j + 1].x - hullpoints[j].x;

                // Y-Wert ermitteln
                var fc3 = (hullpoints[j + 1].y + hullpoints[j].y) / 2;

                // X- und Y-Wert summieren
                max_y = max_y + fc2 * fc3;

                // Abstand zwischen Mittelpunkt und Einschusswert ermitteln
                var fc4 = Math.Sqrt((Math.Pow((hullpoints[j].x - mittelPt.X), 2) + Math.Pow((hullpoints[j].y - mittelPt.Y), 2)));
                // Only distances larger than the current maximum are kept, so max_x ends as the
                // largest vertex distance.
                if (max_x < fc4)
                {
                    max_x = fc4;
                }
            }
            // Breite berechnen
            x = (float)(center_x + mittelPt.X * mmToPixel + mVerschiebung.X);
            //Höhe berechnen
            y = (float)((double)center_y + mittelPt.Y * (double)mmToPixel + (double)mVerschiebung.Y);

            //Klicks für Mittlere Treffer malen
            if (mCfg.ProTrefferbild)
            {
                // With ProTrefferbild set, the click correction is taken from the mean point of
                // the group.
                this.DrawKlicks(g, mittelPt.X, mittelPt.Y);
            }


            //Punkt für den Kreismittelpunkt
            g.DrawLine(new Pen(Brushes.LimeGreen, pen_width), (float)(x - max_x * mmToPixel * 0.5), y, (float)(x + max_x * mmToPixel * 0.5), y);
            // The two cross arms each span max_x scaled to pixels, so the cross is as wide as the
            // group's largest radius.
            g.DrawLine(new Pen(Brushes.LimeGreen, pen_width), x, (float)(y - max_x * mmToPixel * 0.5), x, (float)(y + max_x * mmToPixel * 0.5));

            //smallest circle malen
            ConvexhullPoint smalles_circle_point = new ConvexhullPoint(0.0, 0.0);
            // Calc fills the center and radius through ref; they start at the origin and 0.
            double smallest_circle_rad = 0.0;
            // The enclosing circle is worked out from the hull points, which already include the
            // shot radius, so the circle wraps the shot edges.
            SmallestCircleProvider.Calc(hullpoints.ToList(), ref smalles_circle_point, ref smallest_circle_rad);

            // The ellipse's top-left corner is the circle center minus the radius on both axes,
            // converted to pixels.
            x = (float)(center_x + (smalles_circle_point.x - smallest_circle_rad) * mmToPixel + mVerschiebung.X);
            y = (float)(center_y + (smalles_circle_point.y - smallest_circle_rad) * mmToPixel + mVerschiebung.Y);

            // Width and height are both the scaled diameter, so the ellipse is a circle.
            g.DrawEllipse(new Pen(Brushes.Salmon, pen_width),
                    x,
                    y,
                    (float)(smallest_circle_rad * 2.0) * mmToPixel,
                    (float)(smallest_circle_rad * 2.0) * mmToPixel);

            // The label reads "diameter/max_y" with one decimal each, the diameter being twice
            // max_x.
            SizeF txt_size = g.MeasureString(
                String.Format("{0:F1}/{1:F1}",
                max_x * 2.0, max_y), new Font("Arial", 12, FontStyle.Bold));

            // The gray box sits in the bottom-left corner of the square area at y = image_size -
            // text height, sized to the measured text.
            g.FillRectangle(
                Brushes.Gray,
                0,
                image_size - txt_size.Height,
                txt_size.Width,
                txt_size.Height);


            // The text goes 2 pixels below the box top to leave a small margin.
            g.DrawString(
                String.Format("{0:F1}/{1:F1}",
                max_x * 2.0, max_y), new Font("Arial", 12, FontStyle.Bold),
                Brushes.White,
                0,
                image_size - txt_size.Height + 2);
        }

        /// <summary>
        ///   Klicks berechnen
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void DrawKlicks(Graphics g, double x, double y)
        {
            // Klicks
            double mm_Klick = 2.5 / (mKlicks / 2d);

            // One click covers 2.5 / (mKlicks / 2) units, and the result is halved again and
            // truncated toward zero. Example: mKlicks 10 gives 0.5, so x = 1.3 gives (int)1.3 = 1.
            // With mKlicks 0 the click size is infinite and both values become 0.
            mKlick_H = (int)((x / mm_Klick / 2));
            // Negated so a downward screen coordinate gives a negative vertical click count.
            mKlick_V = (int)((-y / mm_Klick / 2)); // -! weil + nach oben geht

            // Nach rechts muss der Wert positiv sein
            // Nach links muss der Wert negativ sein
        }

        /// <summary>
        ///   Berechnung der Kreispunkte
        /// </summary>
        /// <param name="p"></param>
        /// <param name="list"></param>
        private void GetKreisPunkte(ConvexhullPoint p, List<ConvexhullPoint> list)
        {
            // Adds points about one degree apart on a circle of radius mKaliber / 20 around p, so
            // the later convex hull wraps the shot edges and not just their centers.
            for (double i = 0; i < 2 * Math.PI; i += Math.PI / 180)
            {
                // Sin gives the x part and Cos the y part, so the points start straight below the
                // center (positive y) and go around from there.
                ConvexhullPoint p2 = new ConvexhullPoint(mKaliber / 20 * Math.Sin(i), mKaliber / 20 * Math.Cos(i));
                // The list is extended in place; the caller collects the circles of all shots in
                // one list.
                list.Add(new ConvexhullPoint(p.x + p2.x, p.y + p2.y));
            }
        }


        /// <summary>
        ///   Bild mit allen Trefferdaten
        /// </summary>
        /// <param name="shots"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        /// <returns></returns>
        public System.Drawing.Image GetTrefferBild(List<ElementTrace> shots, int width, int height, int vonTreffer, int aktTreffer,
            Target typ, Kaliber kaliber, Configuration cfg)
        {
            // Builds the full colored training image: pick the click count and caliber, measure
            // the group spread, choose a zoom, draw the target and shots, then the group outline
            // when there are several shots. The order matters: ismatch has to be set before
            // CreateTarget reads it, and the outline is drawn last so it sits on top.
            this.mCfg = cfg;

            // Anzahl der Klicks
            int Klicks = 0;
            // The checks run in order 20, 15, 10, so when several flags are set the later one
            // wins; for example, Klick20er and Klick10er together give 10. No flag leaves 0.
            if (cfg.Klick20er)
                Klicks = 20;
            if (cfg.Klick15er)
                Klicks = 15;
            if (cfg.Klick10er)
                Klicks = 10;

            // Stored as the enum's integer value; both shot_size and GetKreisPunkte depend on it.
            mKaliber = (int)kaliber;

            // Anzahl der Klicks
            mKlicks = Klicks;
            // Typ der Scheibe
            TargetTyp = typ;

            // The bitmap and Graphics are returned or left to the caller; Format32bppRgb has no
            // alpha channel.
            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            // Berechnungsdaten ausgeben
            double max = 0;
            double fc;
            int i = 0;
            List<ConvexhullPoint> liste = new List<ConvexhullPoint>();
            ConvexhullPoint[] hullpoints;

            double x;
            double y;
            // Taken from the first shot only; an empty or null list counts as not a match, which
            // turns the corner triangle on.
            ismatch = (shots != null && shots.Count > 0) ? shots[0].IsMatch : false;
            PointF richtung = new PointF(0, 0);
            // Schussanzahl ausgeben
            foreach (var et in shots)
            {
                // Daten Schussanlage zum Zielrechner kop.
                if (et.AnlagenShot != null)
                {
                    // Machine coordinates replace the manually adjusted ones whenever an
                    // AnlagenShot exists.
                    x = et.AnlagenShot.X;
                    y = et.AnlagenShot.Y;
                }
                else
                {
                    // Without an AnlagenShot, the manual offset is added so the outline matches
                    // where DrawShot puts the shot.
                    x = et.X + et.ManuellVerschiebung.X;
                    y = et.Y + et.ManuellVerschiebung.Y;
                }

                // richtung adds up the coordinates and is later divided by the shot count to get
                // the mean point.
                richtung.X += (float)x;
                richtung.Y += (float)y;

                // max is the largest distance of any shot from the target center; it drives the
                // zoom below.
                fc = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                if (max < fc)
                {
                    max = fc;
                }
                // Each shot contributes a ring of edge points to liste for the hull.
                this.GetKreisPunkte(new ConvexhullPoint(x, y), liste);

                i++;
            }

            hullpoints = new ConvexhullPoint[shots.Count];

            // Scheibengröße anpassen
            double size = 0;
            // Zooms in only when the ring-1 size / 10 exceeds twice max by more than 10 and some
            // shot is off-center. Example: with 40 for that size and max 5, 40 - 10 = 30 > 10, so
            // the rifle size is 40 - (5 + 3) * 2 = 24. A tighter group gives a larger size and so
            // a larger target.
            if (Calc.getMaxRadius(1, TargetTyp) / 10 - max * 2 > 10 && max > 0)
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        // The margin of 3 (rifle) or 10 (pistol) added to max keeps the outermost
                        // shot away from the image edge.
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - (max + 3) * 2;  // BLACK SIZE MM
                        break;
                    case Target.Luftpistole10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - (max + 10) * 2;
                        break;
                }
            }
            else
            {
                // Fallback zooms for wide spreads or an all-centered group; target types other
                // than these two get size 0.
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = 8.0;
                        break;
                    case Target.Luftpistole10m:
                        size = 11.0;
                        break;
                }
            }

            // size is passed as the zoom to ReCalcZoom, so it sets mmToPixel for everything drawn
            // after.
            CreateTarget(g, width, height, size);

            // Getroffene Ringe einzeichnen
            DrawTreffer(g, shots, vonTreffer, aktTreffer);

            //Trefferbild bzw Trefferkreis muss bei mehreren/ohne schusstagebuch angezeigt werden
            //version 1.0.0.253: Radio button um im Trainungsbereich das anzeigen des Treffferkreises
            //zu deaktiviert und aktiveren
            if (shots.Count > 1 && mCfg.AllgemeinTrefferKreis)
            {
                // Richtung Treffer zum Mittelpunkt
                richtung.X = richtung.X / i;
                // i equals shots.Count here, which the outer condition keeps above 1, so there is
                // no division by zero.
                richtung.Y = richtung.Y / i;

                // Summe bilden
                i = 0;

                // The edge-point list is copied into an array for the convex hull routine.
                hullpoints = new ConvexhullPoint[liste.Count];
                foreach (ConvexhullPoint p in liste)
                {
                      hullpoints[i] = p;
                      i = ++i;
                }

                // The hull of all shot-edge circles gives the outline of the whole group.
                var hp = Convexhull.convexhull(hullpoints);

                // The mean point goes in so the cross and the distances are measured from the
                // group center.
                DrawTrefferbildRand(g, hp, richtung);
            }

            // Returned with its Graphics undisposed; the caller owns the image.
            return bmp;
        }

        /// <summary>
        ///   Bild mit Treffern auf weißem Hintergrund
        /// </summary>
        /// <param name="shots"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        /// <param name="typ"></param>
        /// <param name="kaliber"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public System.Drawing.Image GetWhiteTrefferBild(List<ElementTrace> shots, int width, int height, int vonTreffer, int aktTreffer,
            Target typ, Kaliber kaliber, Configuration cfg)
        {
            // Renders the white target with gray non-current shots and the current one colored on
            // top. mKaliber and mKlicks are not set here, so the shot size and click values come
            // from whatever earlier call set them (0 on a new instance). No group outline is
            // drawn.
            this.mCfg = cfg;
            // Typ der Scheibe
            TargetTyp = typ;

            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            // Berechnungsdaten ausgeben
            double max = 0;
            double fc;
            int i = 0;
            List<ConvexhullPoint> liste = new List<ConvexhullPoint>();

            double x;
            double y;
            PointF richtung = new PointF(0, 0);
            // Schussanzahl ausgeben
            foreach (var et in shots)
            {
                // ManuellVerschiebung is not added here, which matches the four-argument DrawShot
                // used below.
                if (et.AnlagenShot != null)
                {
                    x = et.AnlagenShot.X;
                    y = et.AnlagenShot.Y;
                }
                else
                {
                    x = et.X;
                    y = et.Y;
                }

                richtung.X += (float)x;
                richtung.Y += (float)y;

                fc = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                // Shots at or beyond half of getMaxRadius(4) / 10 are left out of max, so distant
                // outliers do not shrink the zoom.
                if ((max < fc) && (fc < Calc.getMaxRadius(4, this.TargetTyp) / 10 / 2))
                {
                    max = fc;
                }

                this.GetKreisPunkte(new ConvexhullPoint(x, y), liste);
                i++;
            }

            // Scheibengröße anpassen
            double size = 0;
            // Same zoom rule as GetTrefferBild, including the margins of 3 and 10 and the
            // fallbacks of 8 and 11.
            if (Calc.getMaxRadius(1, TargetTyp) / 10 - max * 2 > 10 && max > 0)
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - (max + 3) * 2;
                        break;
                    case Target.Luftpistole10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - (max + 10) * 2;
                        break;
                }
            }
            else
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = 8.0;
                        break;
                    case Target.Luftpistole10m:
                        size = 11.0;
                        break;
                }
            }

            // The white target with a black frame; the shots are drawn over it afterwards.
            CreateWhiteTarget(g, width, height, size);

            // Getroffene Ringe einzeichnen
            DrawWhiteTreffer(g, shots, vonTreffer, aktTreffer);

            // The caller owns the returned bitmap.
            return bmp;
        }

        /// <summary>
        ///   Getroffende Scheibe für die Statistikansicht
        /// </summary>
        /// <param name="shots"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        /// <param name="typ"></param>
        /// <param name="kaliber"></param>
        /// <param name="cfg"></param>
        /// <param name="draw_act_shot"></param>
        /// <returns></returns>
        public System.Drawing.Image GetStatistikTrefferBild(List<ElementTrace> shots, int width, int height, int vonTreffer, int aktTreffer,
            Target typ, Kaliber kaliber, Configuration cfg, bool draw_act_shot)
        {
            // Renders the statistic view: a white target at a fixed zoom and every shot as a fixed
            // 10-pixel gray circle, with the current shot optionally in blue. vonTreffer and
            // aktTreffer are absolute shot numbers passed to DrawStatistikTreffer.
            this.mCfg = cfg;
            // Typ der Scheibe
            TargetTyp = typ;

            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            // Berechnungsdaten ausgeben
            double max = 0;
            double fc;
            int i = 0;
            List<ConvexhullPoint> liste = new List<ConvexhullPoint>();
            double x;
            double y;
            PointF richtung = new PointF(0, 0);
            foreach (var et in shots)
            {
                if (et.AnlagenShot != null)
                {
                    x = et.AnlagenShot.X;
                    y = et.AnlagenShot.Y;
                }
                else
                {
                    x = et.X;
                    y = et.Y;
                }

                richtung.X += (float)x;
                richtung.Y += (float)y;

                fc = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                if (max < fc)
                {
                    max = fc;
                }

                this.GetKreisPunkte(new ConvexhullPoint(x, y), liste);
                i++;
            }

            // Scheibengröße anpassen
            double size = 0;
            // The zoom does not depend on the spread here: both target types use ring-1 size / 10
            // minus 4, and other types get 0.
            switch (typ)
            {
                case Target.Luftgewehr10m:
                    size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - 4; // BLACK SIZE MM
                    break;
                case Target.Luftpistole10m:
                    size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - 4;
                    break;
            }

            // Sets the pixel fields that DrawStatistikShot then reads.
            CreateWhiteTarget(g, width, height, size);

            // Getroffene Ringe einzeichnen
            DrawStatistikTreffer(g, shots, vonTreffer, aktTreffer, draw_act_shot);

            return bmp;
        }

        /// <summary>
        /// Captures a WPF element as a System.Drawing image. It renders the element to a bitmap,
        /// puts that in an Image control that is measured and arranged by hand, renders again and
        /// encodes to PNG. The size falls back to Width/Height when the element has not been laid
        /// out and ActualWidth/ActualHeight are still 0.
        /// </summary>
        public System.Drawing.Image ConvertControlToImage(FrameworkElement controlToRender)
        {
            // Rendering at 90 DPI in both directions sets the DPI of the resulting bitmap.
            var screenShot = new RenderTargetBitmap(
                (int)(controlToRender.ActualWidth == 0 ? controlToRender.Width : controlToRender.ActualWidth),
                (int)(controlToRender.ActualHeight == 0 ? controlToRender.Height : controlToRender.ActualHeight),
                90,
                90,
                PixelFormats.Default);
            // RenderTargetBitmap.Render takes a Visual, and every FrameworkElement is one.
            System.Windows.Media.Visual vis = controlToRender;
            screenShot.Render(vis);

            // Stretch.None keeps the captured pixels at their size in the second pass.
            var image = new System.Windows.Controls.Image();
            image.Source = screenShot;
            image.Stretch = System.Windows.Media.Stretch.None;

            // You need to specify the image size to fit the control.
            image.Measure(new System.Windows.Size(
                (int)(controlToRender.ActualWidth == 0 ? controlToRender.Width : controlToRender.ActualWidth),
                (int)(controlToRender.ActualHeight == 0 ? controlToRender.Height : controlToRender.ActualHeight)));
            // DesiredSize is only valid after Measure, which is why Measure comes first.
            System.Windows.Size sz = image.DesiredSize;
            // Layout not updated yet so you need to update it here.
            image.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0),
                sz));
            // The second bitmap uses the first one's size so the arranged image maps onto it
            // without scaling.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)(screenShot.Width),
                (int)(screenShot.Height), 90d, 90d, PixelFormats.Default);
            bmp.Render(image);

            // PNG encoding gives a lossless byte stream that System.Drawing can read back.
            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));
            // The MemoryStream stays open because System.Drawing.Image.FromStream needs its stream
            // for as long as the image is used.
            Stream stream = new MemoryStream();
            png.Save(stream);
            stream.Position = 0;
            // Position was reset to 0 above so the decoder reads from the start of the PNG data.
            return System.Drawing.Image.FromStream(stream);
        }

        /// <summary>
        /// bild mit nur einem schuss aber immer dem status der bildanzeige uebernehmen.
        /// </summary>
        /// <param name="shots"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        /// <returns></returns>
        public System.Drawing.Image GetSchussBild(ElementTrace shot, int width, int height, int TrefferNr,
            Target typ, Kaliber kaliber, Configuration cfg)
        {
            // Renders one shot on the white target, colored by value and without a number. The
            // zoom comes from the shot's distance to the center, with 1.5 used when the shot is
            // null or exactly at the center.
            this.mCfg = cfg;

            // Sets the caliber before drawing so shot_size matches the shot.
            mKaliber = (int)kaliber;

            TargetTyp = typ;

            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            // Berechnungsdaten ausgeben
            double max = 0;
            double fc;
            double x;
            double y;
            PointF richtung = new PointF(0, 0);

            // A null shot still gives a target, zoomed as if a shot were 1.5 away.
            if (shot != null)
            {
                // Daten Schussanlage zum Zielrechner kop.
                if (shot.AnlagenShot != null)
                {

                    x = shot.AnlagenShot.X;
                    y = shot.AnlagenShot.Y;
                }
                else
                {
                    x = shot.X;
                    y = shot.Y;
                }


                richtung.X += (float)x;
                richtung.Y += (float)y;

                fc = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                if (max < fc)
                {
                    max = fc;
                }
            }
            else
            {
                max = 1.5;
            }

            double size = 0;
            // A shot exactly at the center would otherwise give max 0 and skip the zoom-in branch.
            if (max == 0)
            {
                max = 1.5;
            }

            // Scheibengröße anpassen
            if (Calc.getMaxRadius(1, TargetTyp) / 10 - max * 2 > 10 && max > 0)
            {
                // Unlike GetTrefferBild, no extra margin is added: size is ring-1 size / 10 minus
                // twice the distance, for both target types.
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - max * 2;
                        break;
                    case Target.Luftpistole10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - max * 2;
                        break;
                }
            }
            else
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = 8.0;
                        break;
                    case Target.Luftpistole10m:
                        size = 11.0;
                        break;
                }
            }

            // The pixel fields are recomputed from this zoom before the shot is drawn.
            CreateWhiteTarget(g, width, height, size);

            // This DrawTreffer overload ignores null and draws without a number.
            DrawTreffer(g, shot);

            return bmp;
        }

        /// <summary>
        /// Draws a circle of radius x around (centerX, centerY), filled with the brush or outlined
        /// with a pen whose width is factor. The pen width therefore grows with the print scale.
        /// </summary>
        private void SetEllipse(Graphics g, double x, double centerX, double centerY, double factor, Brush brush, bool isfill = false)
        {
            // FillEllipse and DrawEllipse take the bounding box, so the corner is center minus
            // radius and the size is twice the radius.
            if (isfill)
                g.FillEllipse(brush, (float)(centerX - x), (float)(centerY - x), (float)(x * 2), (float)(x * 2));
            else
                g.DrawEllipse(new Pen(brush, (float)factor), (float)(centerX - x), (float)(centerY - x), (float)(x * 2), (float)(x * 2));
        }

        /// <summary>
        /// Draws a print target with its own local scale, independent of ReCalcZoom. The view
        /// radius starts at half of getMaxRadius(8), grows to include the lowest-scoring shot plus
        /// its caliber radius and a margin of 2, and is capped at ring 1. Rings 1 to 11, labels for
        /// rings 1 to 8, the corner triangle and plain white shot circles follow. Returns null for
        /// a non-positive width or height.
        /// </summary>
        public System.Drawing.Image CreatePrintTarget(List<ElementTrace> shots, int width, int height,
          Target targettype, Kaliber kaliber, Configuration cfg)
        {
            // Half the ring-8 value is the smallest view radius, so at least rings 8 and beyond
            // stay in view.
            double maxRadius = Calc.getMaxRadius(8, targettype) / 2;
            // This local ismatch hides the field and comes only from the shot chosen below.
            bool ismatch = false;
            ElementTrace highetstring = null;
            // The loop keeps the shot with the lowest value, using the AnlagenShot result when
            // there is one and otherwise Calc.getSchusswert on the shot position.
            if (shots != null && shots.Count > 0)
            {
                foreach (var et in shots)
                {
                    if (highetstring == null)
                    {
                        highetstring = et;
                    }
                    else
                    {
                        // The value is recomputed for the current candidate on every pass instead
                        // of being cached.
                        var rt = highetstring.AnlagenShot != null ? highetstring.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)highetstring.X, (float)highetstring.Y), targettype, kaliber);
                        var ndrn = et.AnlagenShot != null ? et.AnlagenShot.Result : Calc.getSchusswert(new System.Drawing.PointF((float)et.X, (float)et.Y), targettype, kaliber);
                        // Replacing when the kept value is higher means ties keep the earlier shot
                        // and the lowest value wins.
                        if (rt > ndrn)
                        {
                            highetstring = et;
                        }
                    }
                }
                // The target's match flag and the view radius both come from this lowest-value
                // shot.
                if (highetstring != null)
                {
                    ismatch = highetstring.IsMatch;
                    // The absolute coordinates give the farthest extent on each axis, regardless
                    // of direction.
                    var XX = Math.Abs(highetstring.AnlagenShot != null ? highetstring.AnlagenShot.X : highetstring.X);
                    var YY = Math.Abs(highetstring.AnlagenShot != null ? highetstring.AnlagenShot.Y : highetstring.Y);
                    //Schussverschiebung vom Mittelpunkt hinzurechnen
                    XX = XX + (Calc.getKaliberSize(kaliber) / 20);
                    // Adds half the shot diameter (kaliber size / 20) and then multiplies by 10,
                    // putting the result in the same units as the getMaxRadius values / 2.
                    XX = XX * 10;
                    YY = YY + (Calc.getKaliberSize(kaliber) / 20);
                    YY = YY * 10;
                    // The view radius only grows here; the larger of the two axes wins.
                    if (YY > maxRadius)
                    {
                        maxRadius = YY;
                    }
                    if (XX > maxRadius)
                    {
                        maxRadius = XX;
                    }
                }
            }
            // The margin of 2 keeps the outermost shot from touching the image edge.
            maxRadius = maxRadius + 2;
            // The view never shows more than ring 1.
            if (maxRadius > Calc.getMaxRadius(1, targettype))
            {
                maxRadius = Calc.getMaxRadius(1, targettype);
            }

            // X und Y kein Wert darf negativ sein, ansonsten erhält man null zurück
            if (width <= 0 || height <= 0)
                return null;

            // The bitmap is only created after the size check, so a null result means nothing was
            // allocated.
            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Graphics g = System.Drawing.Graphics.FromImage(bmp);

            //Mittelpunkt des Bildes berechnen
            double cx = width / 2d;      // Bildmittelpunkt x
            // cx and cy are doubles, so odd sizes give half-pixel centers and no rounding happens.
            double cy = height / 2d;     // Bildmittelpunkt y

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, bmp.Width, bmp.Height);


            //Durchmesser bzw. Radius f. Berechnung
            double dmh = width >= height ? height / 2d : width / 2d; //Der Kleinere Durchmesser muss berechnet werden

            //Faktor Innenwert
            double factor = dmh / maxRadius;
            // dn_d is the radius of the light gray filled area, and d_d_1nd is the first ring
            // radius at which that fill is drawn.
            double dn_d = Calc.getBlackTargetSize(targettype) * 10 / 2; //Radius der Trefferfläche
            // Both values are multiplied by 10 and halved to be in the same units as xd.
            double d_d_1nd = Calc.getFirstBlackNumberTargetSize(targettype) * 10 / 2; //Radius der Scheibe mit einem schwarzen Ring und den Zahlen

            // Zielscheibe zeichnen
            bool flfill = false;
            //Ringe einzeichnen
            for (int kreis = 1; kreis <= 11; kreis++)
            {
                //Ursprüngliche Werte für Zielscheibe
                double xd = Calc.getMaxRadius(kreis, targettype) / 2; //Radius der Scheibe
                //Faktor dazu den entsprechen Radius in Pixel per Faktor umrechen
                double InnerFactor = xd * factor;

                // radInner is the ring spacing in pixels; it sets the label font size and the
                // label inset.
                double radInner = Calc.getDistance(targettype) * factor;

                // The fill is drawn once, at the first ring whose radius is at or inside d_d_1nd,
                // before that ring's outline, so later (smaller) ring outlines are drawn on top of
                // it.
                if (d_d_1nd >= xd && !flfill)
                {
                    if (!flfill)
                    {
                        double dn = dn_d * factor;
                        SetEllipse(g, dn, cx, cy, factor, Brushes.LightGray, true);
                    }
                    flfill = true;
                }

                //Den kritischen Status berrechen
                Brush brush = new SolidBrush(dn_d > xd ? Color.DarkGray : Color.Black);
                // Both branches draw the same outline; rings inside the fill use dark gray and the
                // others black.
                if (kreis >= 10 && targettype == Target.Luftgewehr10m)
                    SetEllipse(g, InnerFactor, cx, cy, factor, brush, false);
                else
                    SetEllipse(g, InnerFactor, cx, cy, factor, brush, false);

                // Only rings 1 to 8 get numbers.
                if (kreis <= 8)
                {
                    // Schriftzug größer machen.
                    double hsize;
                    Brush wbrush;
                    // The font size is two thirds of the ring spacing in pixels, so labels scale
                    // with the image.
                    hsize = radInner / 1.5;
                    //Ringbeschriftung in Pixel berechnen
                    wbrush = Brushes.Black;

                    // Measured once per ring and used for all four placements.
                    var fnt = new System.Drawing.Font("Arial", (float)hsize);
                    SizeF sz = g.MeasureString(kreis.ToString(), fnt);
                    //Ringbeschriftung
                    for (int c = 0; c < 4; c++)
                    {
                        double newx = 0;
                        double newy = 0;
                        switch (c)
                        {
                            case 0: // links
                                // Each label sits half a ring spacing inside its ring's radius on
                                // its axis, centered by half its measured size, and raised by
                                // sz.Height / 27.
                                newx = cx - (sz.Width / 2) - InnerFactor + (radInner / 2);
                                newy = cy - (sz.Height / 2) - (sz.Height / 27);
                                break;
                            case 1: //rechts
                                newx = cx - (sz.Width / 2) + InnerFactor - (radInner / 2);
                                newy = cy - (sz.Height / 2) - (sz.Height / 27);
                                break;
                            case 2: //oben
                                newx = cx - (sz.Width / 2);
                                // Top and bottom work the same way along y, moving the label by
                                // the ring radius less half a spacing.
                                newy = cy - (sz.Height / 2) - (sz.Height / 27) - InnerFactor + (radInner / 2);
                                break;
                            case 3: //unten
                                newx = cx - (sz.Width / 2);
                                newy = cy - (sz.Height / 2) - (sz.Height / 27) + InnerFactor - (radInner / 2);
                                break;
                        }

                        g.DrawString(kreis.ToString(), fnt, wbrush, (float)newx, (float)newy);
                    }
                }
            }


            //Trefferfeld bzw. Rahmen
            //Rahmen + auswarten Markierung
            if (!ismatch)
            {
                // Four points with the last equal to the first, so the fill is a triangle in the
                // top-right corner with legs a quarter of the image height.
                PointF[] modpoints = new PointF[4];
                modpoints[0] = new PointF((float)(width - (height * 0.25)), 0);
                modpoints[1] = new PointF(width, 0);
                modpoints[2] = new PointF(width, (float)(height * 0.25));
                modpoints[3] = new PointF((float)(width - (height * 0.25)), 0);
                g.FillPolygon(Brushes.DarkGray, modpoints);
            }

            // Shots with Result -1 are skipped; all others become white circles of caliber size
            // with a black outline.
            if (shots != null && shots.Count > 0)
            {
                //size of shot
                var shotSize = Calc.getKaliberSize(kaliber);

                // Filtered lazily through LINQ, so the list must not change while this loop runs.
                foreach (var et in shots.Where(n => n.Result != -1))
                {
                    // The AnlagenShot position is preferred, except when it is exactly (0, 0),
                    // which falls back to the shot's own X/Y.
                    var pUXVerschiebung = (et.AnlagenShot == null ? et.X : et.AnlagenShot.X);
                    var UYVerscheibung = (et.AnlagenShot == null ? et.Y : et.AnlagenShot.Y);

                    if (et.AnlagenShot != null)
                    {
                        if (et.AnlagenShot.X == 0 && et.AnlagenShot.Y == 0)
                        {
                            pUXVerschiebung = et.X;
                            UYVerscheibung = et.Y;
                        }
                    }

                    var brush = Brushes.White;
                    // Multiplying by 10 puts the coordinates in the same units as shotSize and
                    // maxRadius before applying factor.
                    pUXVerschiebung = pUXVerschiebung * 10;
                    UYVerscheibung = UYVerscheibung * 10;

                    // The circle's corner is the position minus half the shot size, scaled around
                    // the center, and the width is shotSize times factor.
                    g.FillEllipse(brush, (float)(cx + (pUXVerschiebung - (shotSize / 2)) * factor), (float)(cy + (UYVerscheibung - (shotSize / 2)) * factor), (float)(shotSize * factor), (float)(shotSize * factor));
                    g.DrawEllipse(Pens.Black, (float)(cx + (pUXVerschiebung - (shotSize / 2)) * factor), (float)(cy + (UYVerscheibung - (shotSize / 2)) * factor), (float)(shotSize * factor), (float)(shotSize * factor));
                }
            }

            return bmp;
        }

        /// <summary>
        /// Not numbered separately, see 1634.
        /// </summary>
        public System.Drawing.Image GetSchussBildWithNo(ElementTrace shot, int width, int height, int TrefferNr,
           Target typ, Kaliber kaliber, Configuration cfg)
        {
            // Renders one shot on the white target with its shot number, always in its value color
            // because TrefferNr is passed as both the shot and the current number. The zoom rule
            // is the same as in GetSchussBild, and a null shot leaves only the target.
            this.mCfg = cfg;

            mKaliber = (int)kaliber;

            TargetTyp = typ;

            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            // Berechnungsdaten ausgeben
            double max = 0;
            double fc;
            double x;
            double y;
            PointF richtung = new PointF(0, 0);

            if (shot != null)
            {
                // Daten Schussanlage zum Zielrechner kop.
                if (shot.AnlagenShot != null)
                {

                    x = shot.AnlagenShot.X;
                    y = shot.AnlagenShot.Y;
                }
                else
                {
                    x = shot.X;
                    y = shot.Y;
                }


                richtung.X += (float)x;
                richtung.Y += (float)y;

                fc = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                if (max < fc)
                {
                    max = fc;
                }
            }
            else
            {
                max = 1.5;
            }

            double size = 0;
            // Same fallback: a shot at the center or a missing shot gives distance 1.5 and so a
            // defined zoom.
            if (max == 0)
            {
                max = 1.5;
            }

            // Scheibengröße anpassen
            if (Calc.getMaxRadius(1, TargetTyp) / 10 - max * 2 > 10 && max > 0)
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - max * 2;
                        break;
                    case Target.Luftpistole10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - max * 2;
                        break;
                }
            }
            else
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = 8.0;
                        break;
                    case Target.Luftpistole10m:
                        size = 11.0;
                        break;
                }
            }

            // Must come before DrawShot, which reads the pixel fields it sets.
            CreateWhiteTarget(g, width, height, size);
            if (shot != null)
            {
                // With ProSchuss set, this also updates Klicks, using mKlicks from an earlier
                // GetTrefferBild call.
                DrawShot(shot, g, TrefferNr, TrefferNr);
            }

            return bmp;
        }
        /// <summary>
        /// bild mit nur einem schuss aber immer dem status der bildanzeige uebernehmen.
        /// </summary>
        /// <param name="shots"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="vonTreffer"></param>
        /// <param name="aktTreffer"></param>
        /// <returns></returns>
        public System.Drawing.Image GetSchussBildWithResult(ElementTrace shot, int width, int height, int TrefferNr,
            Target typ, Kaliber kaliber, Configuration cfg)
        {
            // Renders one shot on the white target, colored by value and labeled with its value to
            // one decimal via DrawShotWithResult. TrefferNr does not change the drawing. The zoom
            // follows the single-shot rule, with 1.5 used for a missing or centered shot.
            this.mCfg = cfg;

            mKaliber = (int)kaliber;

            // Set before the zoom calculation, which calls Calc.getMaxRadius with this type.
            TargetTyp = typ;

            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // Hintergrund des Bildes weiß ausfüllen
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            // Berechnungsdaten ausgeben
            double max = 0;
            double fc;
            double x;
            double y;
            PointF richtung = new PointF(0, 0);

            if (shot != null)
            {
                // Daten Schussanlage zum Zielrechner kop.
                if (shot.AnlagenShot != null)
                {
                    x = shot.AnlagenShot.X;
                    y = shot.AnlagenShot.Y;
                }
                else
                {
                    x = shot.X;
                    y = shot.Y;
                }


                richtung.X += (float)x;
                richtung.Y += (float)y;

                fc = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                if (max < fc)
                {
                    max = fc;
                }
            }
            else
            {
                max = 1.5;
            }

            double size = 0;
            // Stops a centered shot from giving max 0, which would skip the zoom-in branch.
            if (max == 0)
            {
                max = 1.5;
            }

            // Scheibengröße anpassen
            if (Calc.getMaxRadius(1, TargetTyp) / 10 - max * 2 > 10 && max > 0)
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - max * 2;
                        break;
                    case Target.Luftpistole10m:
                        size = Calc.getMaxRadius(1, this.TargetTyp) / 10 - max * 2;
                        break;
                }
            }
            else
            {
                switch (typ)
                {
                    case Target.Luftgewehr10m:
                        size = 8.0;
                        break;
                    case Target.Luftpistole10m:
                        size = 11.0;
                        break;
                }
            }

            // Recomputes the pixel fields that DrawShotWithResult then reads.
            CreateWhiteTarget(g, width, height, size);
            if (shot != null)
            {
                // Nothing is drawn for a null shot, but the empty target is still returned.
                DrawShotWithResult(shot, g);
            }

            return bmp;
        }

        /// <summary>
        /// Returns a white bitmap of the requested size, with nothing else drawn on it.
        /// </summary>
        public Image GetPyramidControlBild(int width, int height)
        {
            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);

            // The background is filled explicitly because Format32bppRgb bitmaps start out black.
            g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

            return bmp;
        }
    }
}
