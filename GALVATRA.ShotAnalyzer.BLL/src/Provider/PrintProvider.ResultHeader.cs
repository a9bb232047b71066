using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Enums;

namespace GALVATRA.ShotAnalyzer.BLL.Provider {
    public partial class PrintProvider : BaseProvider, IDisposable {
        private int DrawHeader(PrintPageEventArgs e, List<ElementTrace> calcList, TrefferBildProvider tb,
            int lastypos, Font font10Bold, Brush brush, Font font10, int serienAbstand, int zeilenAbstand,
            List<List<ElementTrace>> elridexShots) {
            var points = calcList.Select(n => (n.AnlagenShot != null)
                    ? n.AnlagenShot.Result
                    : CalcProvider.getSchusswert(new PointF((float) n.X, (float) n.Y), mTargetTyp, mKaliber))
                .ToList();
            var gesAnss = points.Sum(n => (int) n);
            var gesAns = points.Sum(n => n);
            var ges10er = points.Count(n => n >= 10.2);
            var bitmap = tb.CreatePrintTarget(calcList, 100, 100, mTargetTyp, mKaliber, mCfg);
            e.Graphics.DrawImage(bitmap, 650, lastypos, bitmap.Width, bitmap.Height);
            var font8 = new Font("Arial", 8);
            var diameter = 0.0;
            var middlePoint = CalcMiddlePoint(calcList, ref diameter);
            middlePoint.y *= -1;
            var buffer = string.Format("X= " + ((middlePoint.x >= 0) ? "+" : "") + "{0:F1}", middlePoint.x);
            var size = e.Graphics.MeasureString(buffer, font8);
            e.Graphics.DrawString(buffer, font8, Brushes.Black, 650 + bitmap.Width + 3, lastypos);
            buffer = string.Format("Y= " + ((middlePoint.y >= 0) ? "+" : "") + "{0:F1}", middlePoint.y);
            e.Graphics.DrawString(buffer, font8, Brushes.Black, 650 + bitmap.Width + 3, lastypos + size.Height);
            buffer = string.Format("Ø {0:F1}mm", diameter);
            e.Graphics.DrawString(buffer, font8, Brushes.Black, 650 + bitmap.Width + 3, lastypos + size.Height * 2);
            e.Graphics.DrawString("" + mLangProvider.GetText("Text312") + ":", font10Bold, brush,
                e.MarginBounds.Left - 50,
                lastypos);

            if (!calcList.Any() || calcList.First().AnlagenShot == null) {
                e.Graphics.DrawString("(" + mLangProvider.GetText("Text313") + ")", new Font("Arial", 8), brush,
                    e.MarginBounds.Left - 50,
                    lastypos + 15);
            }

            e.Graphics.DrawString(gesAnss.ToString(CultureInfo.InvariantCulture) + " - " + ges10er + "x", font10Bold,
                brush, e.MarginBounds.Left + 50,
                lastypos);
            e.Graphics.DrawString("S:", font10, brush, e.MarginBounds.Left + 120, lastypos);
            var counter = 1;
            var x = 140;
            serienAbstand = (int) e.Graphics.MeasureString("100 - 10x", font10Bold).Width + 2;
            for (var i = 0; i <= points.Count() / 10; i++) {
                var anzahl = points.Count() - i * 10 > 10 ? 10 : points.Count() - i * 10;
                if (anzahl == 0) {
                    break;
                }

                var sublistp = points.GetRange(i * 10, anzahl);
                var gesAnz = sublistp.Sum(n => (int) n);
                var anz10 = sublistp.Count(n => n >= 10.2);
                e.Graphics.DrawString(gesAnz.ToString(CultureInfo.InvariantCulture) + " - " + anz10 + "x", font10,
                    brush, e.MarginBounds.Left + x, lastypos);
                x += serienAbstand;
                if (counter % 6 == 0 && counter < calcList.Count / 10) {
                    lastypos += zeilenAbstand;
                    x = 140;
                    counter = 0;
                }

                counter++;
            }

            lastypos += zeilenAbstand;
            e.Graphics.DrawString(gesAns.ToString(CultureInfo.InvariantCulture), font10Bold, brush,
                e.MarginBounds.Left + 50,
                lastypos);
            e.Graphics.DrawString("S:", font10, brush, e.MarginBounds.Left + 120, lastypos);
            counter = 1;
            x = 140;
            for (var i = 0; i <= points.Count() / 10; i++) {
                var anzahl = points.Count() - i * 10 > 10 ? 10 : points.Count() - i * 10;
                if (anzahl == 0) {
                    break;
                }

                var sublistp = points.GetRange(i * 10, anzahl);
                var ganz = sublistp.Sum(n => n);
                e.Graphics.DrawString(ganz.ToString(CultureInfo.InvariantCulture), font10, brush,
                    e.MarginBounds.Left + x,
                    lastypos);
                x += serienAbstand;
                if (counter % 6 == 0 && counter < calcList.Count / 10) {
                    lastypos += zeilenAbstand;
                    x = 140;
                    counter = 0;
                }

                counter++;
            }

            lastypos += zeilenAbstand;
            e.Graphics.DrawString("" + mLangProvider.GetText("Text314") + ":", font10Bold, brush,
                e.MarginBounds.Left -
                50,
                lastypos);
            e.Graphics.DrawString("Z:", font10, brush, e.MarginBounds.Left + 120, lastypos);

            counter = 1;
            x = 140;
            var elapsedMax = 0.0;
            for (var i = 0; i <= elridexShots.Count() / 10; i++) {
                var anzahl = calcList.Count() - i * 10 > 10 ? 10 : calcList.Count() - i * 10;
                if (anzahl == 0) {
                    break;
                }

                List<List<ElementTrace>> previousSublist = null;
                if (i > 0) {
                    previousSublist = elridexShots.GetRange((i - 1) * 10, 10);
                }

                var sublist = elridexShots.GetRange(i * 10, anzahl);

                TimeSpan elapsed;

                if (ShotSourceProvider.StartProbe != DateTime.MinValue) {
                    var firstShot = sublist.First()
                        .FirstOrDefault(n => n.Result != 1);
                    if (firstShot != null) {
                        if ((i == 0 && i == elridexShots.Count() / 10) ||
                            (i == 0 && elridexShots.Count == 10)) {
                            if (!firstShot.IsMatch) {
                                elapsed = ShotSourceProvider.StartMatch.Subtract(ShotSourceProvider.StartProbe);
                            }
                            else {
                                if (elridexShots != null && elridexShots.Count > 0) {
                                    elapsed = elridexShots.Last().Last().Time.Subtract(ShotSourceProvider.StartMatch);
                                }
                                else {
                                    elapsed = sublist.Last().Last().Time.Subtract(ShotSourceProvider.StartMatch);
                                }
                            }
                        }
                        else {
                            if (!firstShot.IsMatch && i == 0) {
                                elapsed = sublist.Last().Last().Time.Subtract(ShotSourceProvider.StartProbe);
                            }
                            else if (firstShot.IsMatch && i == 0) {
                                elapsed = sublist.Last().Last().Time.Subtract(ShotSourceProvider.StartMatch);
                            }
                            else if (!firstShot.IsMatch && i == elridexShots.Count() / 10) {
                                if (previousSublist != null) {
                                    elapsed = ShotSourceProvider.StartMatch
                                        .Subtract(previousSublist.Last().Last().Time);
                                }
                                else {
                                    elapsed = ShotSourceProvider.StartMatch.Subtract(sublist.First().First().Time);
                                }
                            }
                            else if (firstShot.IsMatch && i == elridexShots.Count() / 10) {
                                if (previousSublist != null) {
                                    if (elridexShots != null && elridexShots.Count > 0) {
                                        elapsed = elridexShots.Last().Last().Time
                                            .Subtract(previousSublist.Last().Last().Time);
                                    }
                                    else {
                                        elapsed = sublist.Last().Last().Time
                                            .Subtract(previousSublist.Last().Last().Time);
                                    }
                                }
                                else {
                                    elapsed = sublist.Last().Last().Time.Subtract(sublist.First().First().Time);
                                }
                            }
                            else {
                                if (previousSublist == null) {
                                    elapsed = sublist.Last().Last().Time.Subtract(sublist.First().First().Time);
                                }
                                else if (previousSublist != null && previousSublist.Count > 0) {
                                    elapsed = sublist.Last().Last().Time.Subtract(previousSublist.Last().Last().Time);
                                }
                                else {
                                    elapsed = sublist.Last().Last().Time.Subtract(sublist.First().First().Time);
                                }
                            }
                        }
                    }
                    else {
                        if (previousSublist != null && previousSublist.Count > 0) {
                            elapsed = sublist.Last().Last().Time.Subtract(previousSublist.Last().Last().Time);
                        }
                        else {
                            elapsed = sublist.Last().Last().Time.Subtract(sublist.First().First().Time);
                        }
                    }
                }
                else {
                    if (previousSublist != null && previousSublist.Count > 0) {
                        elapsed = sublist.Last().Last().Time.Subtract(previousSublist.Last().Last().Time);
                    }
                    else {
                        elapsed = sublist.Last().Last().Time.Subtract(sublist.First().First().Time);
                    }
                }

                e.Graphics.DrawString(new DateTime().AddMilliseconds(Math.Abs(elapsed.TotalMilliseconds))
                        .ToString("mm:ss", CultureInfo.InvariantCulture), font10, brush,
                    e.MarginBounds.Left + x,
                    lastypos);
                x += serienAbstand;
                if (counter % 6 == 0 && counter < calcList.Count / 10) {
                    lastypos += zeilenAbstand;
                    x = 140;
                    counter = 0;
                }

                counter++;
            }

            if (ShotSourceProvider.StartProbe != DateTime.MinValue &&
                ShotSourceProvider.StartMatch != DateTime.MinValue && elridexShots.Any()) {
                var firstShot = elridexShots.First()
                    .FirstOrDefault(n => n.Result != 1);
                if (firstShot != null && !firstShot.IsMatch) {
                    elapsedMax = ShotSourceProvider.StartMatch.Subtract(ShotSourceProvider.StartProbe).TotalMilliseconds;
                }
                else if (firstShot != null && firstShot.IsMatch) {
                    elapsedMax = elridexShots.Last().Last().Time.Subtract(ShotSourceProvider.StartMatch).TotalMilliseconds;
                }
                else {
                    elapsedMax = elridexShots.Last().Last().Time.Subtract(elridexShots.First().First().Time)
                        .TotalMilliseconds;
                }
            }
            else if (elridexShots.Any()) {
                if (ShotSourceProvider.StartProbe != DateTime.MinValue &&
                    ShotSourceProvider.StartMatch == DateTime.MinValue) {
                    elapsedMax = elridexShots.Last().Last().Time.Subtract(ShotSourceProvider.StartProbe).TotalMilliseconds;
                }
                else if (ShotSourceProvider.StartProbe == DateTime.MinValue &&
                         ShotSourceProvider.StartMatch != DateTime.MinValue) {
                    elapsedMax = elridexShots.Last().Last().Time.Subtract(ShotSourceProvider.StartMatch)
                        .TotalMilliseconds;
                }
                else {
                    elapsedMax = elridexShots.Last().Last().Time.Subtract(elridexShots.First().First().Time)
                        .TotalMilliseconds;
                }
            }

            elapsedMax = Math.Abs(elapsedMax);
            var elapsedMaxTime = new DateTime().AddMilliseconds(elapsedMax);
            buffer = (elapsedMaxTime.Hour <= 0) ? new DateTime().AddMilliseconds(elapsedMax).ToString("mm\\:ss", CultureInfo.InvariantCulture) : new DateTime().AddMilliseconds(elapsedMax).ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture);
            e.Graphics.DrawString(buffer, font10Bold, brush, e.MarginBounds.Left + 50, lastypos);
            lastypos += zeilenAbstand;

            var length = e.Graphics.MeasureString(mLangProvider.GetText("Text245") + " (> 1min):", font10Bold);
            e.Graphics.DrawString(mLangProvider.GetText("Text245") + " (> 1min):", font10Bold, brush,
                e.MarginBounds.Left -
                50,
                lastypos);
            var pen = new Pen(Brushes.Green);
            pen.DashPattern = new[] {1f, 1f};
            pen.Width = 5;
            e.Graphics.DrawLine(pen, e.MarginBounds.Left + length.Width - 50, lastypos + length.Height / 2,
                e.MarginBounds.Left + length.Width - 50 + 45, lastypos + length.Height / 2);
            e.Graphics.DrawString(mLangProvider.GetText("Text245") + " (> 2min):", font10Bold, brush,
                e.MarginBounds.Left + 120,
                lastypos);
            var pen2 = new Pen(Brushes.Red);
            pen2.DashPattern = new[] {1f, 1f};
            pen2.Width = 5;
            e.Graphics.DrawLine(pen2, e.MarginBounds.Left + length.Width + 120, lastypos + length.Height / 2,
                e.MarginBounds.Left + 120 + length.Width + 45, lastypos + length.Height / 2);

            return lastypos;
        }
    }
}
