/*
 * Draws a target as a Bitmap of Width by Height, picking the Luftgewehr_10m or Luftpistole_10m
 * layout from TargetType; any other type gives a plain light-gray image. Each drawing pass first
 * calls ReCalcZoom, which fits a square into the bitmap and derives a pixel scale from ZoomStep
 * and Calc. From that scale it sets ring spacing, ten-ring sizes, pen width, font size and
 * ShotSize, so Center, MMToPixel and ShotSize reflect current settings only after a bitmap is
 * built. DrawTo draws a cached bitmap that is made once and replaced only by PreRender.
 */
using System;
using System.Drawing;

using ShotAnalyzer.BE.Enums;
using ShotAnalyzer.Utilities;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.BE
{
	public class TargetBitmap
	{
		private double zoomStep;
		public double ZoomStep
		{
			get { return zoomStep; }
			set
			{
				zoomStep = value;
			}
		}

		private int width;
		public int Width
		{
			get { return width; }
			set
			{
				width = value;
			}
		}

		private int height;
		public int Height
		{
			get { return height; }
			set
			{
				height = value;
			}
		}

		public bool IsMatch {get; set;}
		public Enums.Target TargetType {get; set;}

		private double mmToPixel;
		public double MMToPixel
		{
			get { return mmToPixel; }
			set { mmToPixel = value; }
		}

		private System.Drawing.Point center;
		public System.Drawing.Point Center
		{
			get { return center; }
			set { center = value; }
		}
		

		/// <summary>
		/// Ring spacing, square side and ten-ring sizes in pixels, set only by ReCalcZoom.
		/// </summary>
		private int distance;
		private int image_size;
		private int innerTen_size;
		private int ten_size;



		private int font_size = 12;
		private int pen_width = 1;
		public int PenWidth
		{
			get { return pen_width; }
		}
		/// <summary>
		/// Offset that centres the square drawing area inside a non-square bitmap.
		/// </summary>
		private Point mVerschiebung;

		private double shotSize;
		public double ShotSize
		{
			get { return shotSize; }
			set { shotSize = value; }
		}

		/// <summary>
		/// Uses the shorter side as the square drawing area and splits the leftover evenly. Width
		/// 400 and Height 300 give image_size 300, offset (50,0) and center (200,150); Width 300
		/// and Height 400 give offset (0,50) and center (150,200).
		/// </summary>
		private void ReCalcZoom()
		{
			image_size = Height;
			mVerschiebung.X = (Width - Height) / 2;
			mVerschiebung.Y = 0;
			
			if (Width < Height)
			{
				image_size = Width;
				mVerschiebung.X = 0;
				mVerschiebung.Y = (Height - Width) / 2;
			}

			// With a zero side nothing below is recalculated, so the scale and sizes keep their
			// previous values.
			if (image_size == 0)
				return;

			center = new System.Drawing.Point(image_size / 2 + mVerschiebung.X, image_size / 2 + mVerschiebung.Y);

			
			// The scale is truncated to whole pixels, so a small bitmap or ZoomStep can drop it to
			// 0, which makes every size derived below 0 as well.
			mmToPixel = (int)((double)image_size * (ZoomStep / Calc.getMaxRadius(1, TargetType)));
			MMToPixel = mmToPixel;

			distance = (int)(Calc.getDistance(TargetType) / 10.0 * (double)mmToPixel);
			innerTen_size = (int)((double)Calc.getMaxRadius(-1, TargetType) / 10.0 * (double)mmToPixel)/2;

			// The value from Calc is divided by 10, scaled, truncated and then halved;
			// innerTen_size is computed with the same steps.
			ten_size = (int)((double)Calc.getMaxRadius(10, TargetType) / 10.0 * (double)mmToPixel)/2;
			// Truncation gives pen width 0 whenever mmToPixel is below 5; mmToPixel 12 gives 2.
			pen_width = (int)(0.2 * (double)mmToPixel);
			// The (int) cast binds to ActualKaliber alone, so only the calibre is truncated and
			// the division and scaling stay in floating point.
			ShotSize = (int)(double)ProviderFactory.Instance.TargetProvider.ActualKaliber/10.0 * (double)mmToPixel;

			// Labels use half the ring spacing as point size, never less than 1: distance 30 gives
			// 15.
			font_size = Math.Max(1, distance / 2);
		}

		/// <summary>
		/// Draws a black disc out to ring 6, a filled white inner ten and nine rings spaced by
		/// distance beyond the ten ring. It then writes the numbers 8 down to 1 along four axes.
		/// </summary>
		private void CreateLGTarget(Graphics g)
		{
			ReCalcZoom();

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			
			
			// The disc radius is 6 * distance + ten_size, the same radius as ring 6 in the loop
			// below.
			g.FillEllipse(Brushes.Black, center.X - distance * 6 - ten_size, center.Y - distance * 6 - ten_size, distance * 6 * 2 + ten_size * 2, distance * 6 * 2 + ten_size * 2);
			g.FillEllipse(Brushes.White, center.X - innerTen_size, center.Y - innerTen_size, innerTen_size * 2, innerTen_size * 2);
			g.DrawEllipse(new Pen(Color.White, pen_width), center.X - ten_size, center.Y - ten_size, ten_size * 2, ten_size * 2);

            int j = 9;
            Pen pen = new Pen(Color.White, pen_width);
            for (int i = 1; i < 10; ++i)
			{
				// j runs from 9 down to 1 as i runs from 1 to 9, so the pen turns black at i = 6.
				// Rings 1 to 5 are white on the disc, and rings 6 to 9 are black on gray.
				if (j == 4)
                    pen = new Pen(Color.Black, pen_width);

				g.DrawEllipse(pen, center.X - i * distance - ten_size, center.Y - i * distance - ten_size, (i * distance) * 2 + ten_size * 2, (i * distance) * 2 + ten_size * 2);
				j--;
			}

			
			j = 8;
			Brush brushWhiteBlack = Brushes.White;
			// Label j = 10 - i sits at (i - 0.5) * distance + ten_size from the centre, midway
			// between rings i - 1 and i. For example, i = 2 places "8" between rings 1 and 2, on
			// the left, right, top and bottom.
			for (int i = 2; i < 10; ++i)
			{
				// Labels 8 to 4 lie inside the disc and are white. From j = 3 (i = 7, at 6.5 *
				// distance, past the disc edge) they are black.
				if (j == 3)
					brushWhiteBlack = Brushes.Black;

				SizeF s = g.MeasureString(j.ToString(), new Font("Arial", font_size));
				g.DrawString(j.ToString(), new Font("Arial", font_size), brushWhiteBlack, (float)(center.X - (i - 1 + 0.5) * distance - s.Width / 2.0 + 2.0 - ten_size), center.Y - s.Height / 2.0f + 1);
				g.DrawString(j.ToString(), new Font("Arial", font_size), brushWhiteBlack, (float)(center.X + (i - 1 + 0.5) * distance - s.Width / 2.0 + 1.0 + ten_size), center.Y - s.Height / 2.0f + 1);
				g.DrawString(j.ToString(), new Font("Arial", font_size), brushWhiteBlack, center.X - s.Width / 2.0f + 2, (float)(center.Y - (i - 1 + 0.5) * distance - s.Height / 2.0 - ten_size));
				g.DrawString(j.ToString(), new Font("Arial", font_size), brushWhiteBlack, center.X - s.Width / 2.0f + 2, (float)(center.Y + (i - 1 + 0.5) * distance - s.Height / 2.0 + 1.0 + ten_size));
				
				j--;
			}

			// When IsMatch is false, a dark gray triangle with legs of Width / 5 covers the top
			// right corner; the -2 y values start it just above the top edge.
			if (this.IsMatch == false)
			{
				PointF[] points = new PointF[3];
				points[0] = new PointF(Width - Width / 5, -2);
				points[1] = new PointF(Width, Width / 5);
				points[2] = new PointF(Width, -2);
				g.FillPolygon(Brushes.DarkGray, points);
			}
		}
		

		/// <summary>
		/// Uses the same ring geometry with a black disc only out to ring 3. Here the ten and inner
		/// ten circles are outlined, not filled.
		/// </summary>
		private void CreateLPTarget(Graphics g)
		{
			ReCalcZoom();

			g.FillRectangle(Brushes.LightGray, 0 , 0, Width, Height);
			if (this.IsMatch == false)
			{
				PointF[] points = new PointF[3];
				points[0] = new PointF(Width - Width / 5, 0);
				points[1] = new PointF(Width, Width / 5);
				points[2] = new PointF(Width, 0);
				g.FillPolygon(Brushes.Black, points);
			}
				

			g.FillEllipse(Brushes.Black, center.X - distance * 3 - ten_size, center.Y - distance * 3 - ten_size, distance * 3 * 2 + ten_size * 2, distance * 3 * 2 + ten_size * 2);
			g.DrawEllipse(new Pen(Brushes.White, pen_width), center.X - innerTen_size, center.Y - innerTen_size, innerTen_size * 2, innerTen_size * 2);
			g.DrawEllipse(new Pen(Brushes.White, pen_width), center.X - ten_size, center.Y - ten_size, ten_size * 2, ten_size * 2);

			int j = 9;
			Pen pen = new Pen(Brushes.White, pen_width);
			for (int i = 1; i < 10; ++i)
			{
				// The pen turns black at j = 6, which is i = 4. Rings 1 to 3 are white inside the
				// disc of radius 3 * distance + ten_size, and rings 4 to 9 are black.
				if (j == 6)
					pen = new Pen(Brushes.Black, pen_width);
				g.DrawEllipse(pen, center.X - i * distance - ten_size, center.Y - i * distance - ten_size, (i * distance) * 2 + ten_size * 2, (i * distance) * 2 + ten_size * 2);
				j--;
			}

			
			j = 8;
			Brush bb = Brushes.White;

			for (int i = 2; i < 10; ++i)
			{
				// Labels 8 and 7 lie inside the disc and stay white; from 6 onward, at 3.5 *
				// distance and beyond, they are black.
				if (j == 6)
					bb = Brushes.Black;
				
				SizeF s = g.MeasureString(j.ToString(), new Font("Arial", font_size));
				g.DrawString(j.ToString(), new Font("Arial", font_size), bb, (float)(center.X - (i - 1 + 0.5) * distance - s.Width / 2.0 + 2.0 - ten_size), center.Y - s.Height / 2.0f + 1);
				g.DrawString(j.ToString(), new Font("Arial", font_size), bb, (float)(center.X + (i - 1 + 0.5) * distance - s.Width / 2.0 + 1.0 + ten_size), center.Y - s.Height / 2.0f + 1);
				g.DrawString(j.ToString(), new Font("Arial", font_size), bb, center.X - s.Width / 2.0f + 2, (float)(center.Y - (i - 1 + 0.5) * distance - s.Height / 2.0 - ten_size));
				g.DrawString(j.ToString(), new Font("Arial", font_size), bb, center.X - s.Width / 2.0f + 2, (float)(center.Y + (i - 1 + 0.5) * distance - s.Height / 2.0 + 1.0 + ten_size));
				
				j--;
			}
		}



		

		/// <summary>
		/// Builds a new bitmap on every call. The Graphics is disposed here, but the returned
		/// bitmap belongs to the caller.
		/// </summary>
		public Bitmap GetBitmap()
		{
			Bitmap bmap = new Bitmap(Width, Height);
			using (Graphics g = Graphics.FromImage(bmap))
			{
				g.Clear(Color.LightGray);
				switch (this.TargetType)
				{
					case Target.Luftgewehr_10m: CreateLGTarget(g); break;
					case Target.Luftpistole_10m: CreateLPTarget(g); break;
				}
			}

			return bmap;
		}

		private Bitmap targetImage = null;
		/// <summary>
		/// Rebuilds the cached image from the current properties; call it after changing size, zoom
		/// or target type, or DrawTo keeps showing the old image.
		/// </summary>
		public void PreRender()
		{
			targetImage = GetBitmap();
		}

		/// <summary>
		/// Draws the cached image with its top left corner at (x, y), building it on first use if
		/// PreRender was never called.
		/// </summary>
		public void DrawTo(Graphics g, int x, int y)
		{
			if (targetImage == null)
			{
                System.Console.WriteLine("new Bitmap");
				targetImage = GetBitmap();
			}

			g.DrawImage(targetImage, x, y);
		}
	}
}
