/*
 * Shows and edits the diary's common settings kept in the Diary section of the shared
 * configuration. There are two kinds of setting: picture choices, stored as indexes into sorted
 * lists of embedded image resources, and free-text fields. The constructor makes sure a
 * configuration is loaded, subscribes to the image selector's selection event and fills every
 * field from the configuration. Clicking a picture fills the shared ImageSelector with the
 * matching image list and brings it to the front. The selection handler writes the chosen index
 * back and saves. Text edits are copied into the configuration as typed and saved by
 * SaveText_OnLostFocus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.Diary
{
	/// <summary>
	/// Interaktionslogik für DiaryCommonDatasControl.xaml
	/// </summary>
	public partial class DiaryCommonDatasControl : UserControl
	{
		/// <summary>
		/// Diary section read in InitControl; the event handlers below reach the same object
		/// through the provider rather than through this field.
		/// </summary>
		private DiaryConfig mConfig;
		private LanguageProvider mLanguageProvider;

		public DiaryCommonDatasControl()
		{
			InitializeComponent();

			// Load runs only when no configuration is active yet, so InitControl can dereference
			// ActualConfig.
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig == null)
			{
				ProviderFactory.Instance.ConfigurationProvider.Load();
			}

			// Subscribed before InitControl, and once per constructed control, so every later
			// selection reaches OnImageSelected.
			ImageSelector.OnSelected += OnImageSelected;

			InitControl();
		}

		public void InitControl()
		{
			SetLanguage();

			mConfig = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary;

			// Without a Diary section a default one is created and attached to the active
			// configuration. Later handlers that go through ActualConfig.Diary then modify this
			// same object.
			if (mConfig == null)
			{
				mConfig = new DiaryConfig();
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary = mConfig;
			}

			// alle Bilder
			var _image = GetImages("Weather")[mConfig.Weather];
			// The preceding lookup treats the stored Weather value as a position in the sorted key
			// list, so Weather = 2 selects the third matching key. A value past the end of the
			// list throws ArgumentOutOfRangeException.
			Wetter_Image.Source =  GetPicture(_image);

			_image = GetImages("Wind")[mConfig.Wind];
			Wind_Image.Source = GetPicture(_image);

			_image = GetImages("Emotion")[mConfig.Emotion];
			Emotion_Image.Source = GetPicture(_image);

			_image = GetImages("Brightness")[mConfig.Brightness];
			Brightness_Image.Source = GetPicture(_image);

			// Sight and tunnel colours both index into the same "Filter" list.
			_image = GetImages("Filter")[mConfig.SightColor];
			SightColor_Image.Source = GetPicture(_image);

			Sight_Text.Text = mConfig.SightDiameter;

			_image = GetImages("Poly")[mConfig.SightPoly];
			SightPoly_Image.Source = GetPicture(_image);

			_image = GetImages("Filter")[mConfig.TunnelColor];
			TunnelColor_Image.Source = GetPicture(_image);

			Tunnel_Text.Text = mConfig.TunnelDiameter;
			Munition_Text.Text = mConfig.Munition;
			Temperatur_Text.Text = mConfig.Temperatur;
		}

		private void SetLanguage()
		{
			mLanguageProvider = ProviderFactory.Instance.LanguageProvider;
			Sight_Title.Content = mLanguageProvider.GetText("Text71");
			SightColor_Title.Content = mLanguageProvider.GetText("Text57");
			Tunnel_Title.Content = mLanguageProvider.GetText("Text104");
			TunnelColor_Title.Content = mLanguageProvider.GetText("Text57");
			Wetter_Title.Content = mLanguageProvider.GetText("Text329");
			Wind_Title.Content = mLanguageProvider.GetText("Text330");
			Emotion_Title.Content = mLanguageProvider.GetText("Text331");
			Brightness_Title.Content = mLanguageProvider.GetText("Text332");
			Temperatur_Title.Content = mLanguageProvider.GetText("Text333");
			Munition_Title.Content = mLanguageProvider.GetText("Text348");

		}

		/// <summary>
		/// Lists the resource keys under one image folder from the WPF resource bundle
		/// "&lt;assembly&gt;.g.resources". The keys there are lower-case paths, so the prefix is
		/// lowered too: "Weather" becomes "images/weather/". The keys are sorted so that stored
		/// indexes map to the same pictures on every call. The result is an empty list when nothing
		/// matches.
		/// </summary>
		private List<string> GetImages(string imageArt)
		{
			List<string> images = new List<string>();
			var assembly = Assembly.GetExecutingAssembly();
			var resourcesName = assembly.GetName().Name + ".g.resources";
			// If the bundle is absent the stream is null and the ResourceReader constructor
			// throws.
			using (var stream = assembly.GetManifestResourceStream(resourcesName))
			{
				using (var reader = new ResourceReader(stream))
				{
					images =
						(from entry in reader.Cast<System.Collections.DictionaryEntry>()
							let key = (string)entry.Key
							where key.StartsWith($"Images/{imageArt}/".ToLower())
							orderby key
							select key).ToList();
				}
			}
			return images;
		}

		private void Wetter_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Weather rows are 40 high; every other picture kind uses 60.
			ImageSelector.RowHeight = 40;
			InitImageSelector("Weather");
		}

		/// <summary>
		/// Rebuilds the selector's list from scratch on each open. ImageArt and Images must be set
		/// before the selector's InitControl runs, and the Z-index of 9999 lifts the selector above
		/// its siblings.
		/// </summary>
		private void InitImageSelector(string imageart)
		{
			ImageSelector.ImageArt = imageart;
			ImageSelector.Images = new List<string>();
			foreach (var _image in GetImages(ImageSelector.ImageArt))
			{
				ImageSelector.Images.Add(_image);
			}

			ImageSelector.InitControl();

			ImageSelector.SetValue(Panel.ZIndexProperty, 9999);
			ImageSelector.Visibility = Visibility.Visible;
		}

		private BitmapImage GetPicture(string name)
		{
			// The name is a resource key returned by GetImages, so the pack URI resolves inside
			// the ShotAnalyzer assembly.
			var p = $"pack://application:,,,/ShotAnalyzer;component/{name}";
			return new BitmapImage(new Uri(p));
		}

		/// <summary>
		/// Chooses the target by e.ImageArt. e.Index is a position in the same sorted list that
		/// InitControl reads from, so the stored value restores this same picture. Saving happens
		/// after every selection, even when no branch matched.
		/// </summary>
		private void OnImageSelected(object sender, SelectionArgs e)
		{
			if (e.ImageArt == "Weather")
			{
				Wetter_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Weather = e.Index;
			}

			if (e.ImageArt == "Wind")
			{
				Wind_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Wind = e.Index;
			}

			if (e.ImageArt == "Emotion")
			{
				Emotion_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Emotion = e.Index;
			}

			if (e.ImageArt == "Brightness")
			{
				Brightness_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Brightness = e.Index;
			}

			// For "Filter", the IsSightFilter and IsTunnelFilter flags set by the click handler
			// that opened the selector decide whether the sight or the tunnel colour changes.
			if (e.ImageArt == "Filter" && ImageSelector.IsSightFilter)
			{
				SightColor_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightColor = e.Index;
			}

			if (e.ImageArt == "Filter" && ImageSelector.IsTunnelFilter)
			{
				TunnelColor_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelColor = e.Index;
			}

			if (e.ImageArt == "Poly")
			{
				SightPoly_Image.Source = GetPicture(e.ImageName);
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightPoly = e.Index;
			}

			ProviderFactory.Instance.ConfigurationProvider.Save();
		}

		private void Wind_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ImageSelector.RowHeight = 60;
			InitImageSelector("Wind");
		}

		private void Emotion_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ImageSelector.RowHeight = 60;
			InitImageSelector("Emotion");
		}

		private void Brightness_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ImageSelector.RowHeight = 60;
			InitImageSelector("Brightness");
		}

		/// <summary>
		/// The two flags are exclusive, so a Filter selection updates only one colour.
		/// </summary>
		private void Sight_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ImageSelector.RowHeight = 60;
			ImageSelector.IsSightFilter = true;
			ImageSelector.IsTunnelFilter = false;
			InitImageSelector("Filter");
			
		}

		private void Tunnel_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{

			ImageSelector.RowHeight = 60;
			ImageSelector.IsTunnelFilter = true;
			ImageSelector.IsSightFilter = false;
			InitImageSelector("Filter");
		}

		/// <summary>
		/// The null checks keep the handler from failing if it fires before a configuration with a
		/// Diary section exists. Nothing is saved here.
		/// </summary>
		private void Temperatur_Text_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig != null && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null)
			{
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Temperatur = Temperatur_Text.Text;
			}

		}

		private void Munition_Text_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig != null && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null)
			{
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.Munition = Munition_Text.Text;
			}
		}

		private void Tunnel_Text_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig != null && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null)
			{
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.TunnelDiameter = Tunnel_Text.Text;
			}
		}

		private void Sight_Text_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (ProviderFactory.Instance.ConfigurationProvider.ActualConfig != null && ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary != null)
			{
				ProviderFactory.Instance.ConfigurationProvider.ActualConfig.Diary.SightDiameter = Sight_Text.Text;
			}
		}

		/// <summary>
		/// The filter flags set here are consulted only for "Filter" selections; the Poly branch
		/// ignores them.
		/// </summary>
		private void SightPoly_Image_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ImageSelector.RowHeight = 60;
			ImageSelector.IsSightFilter = true;
			ImageSelector.IsTunnelFilter = false;
			InitImageSelector("Poly");
		}

		/// <summary>
		/// Persists whatever the text handlers have already copied into the configuration.
		/// </summary>
		private void SaveText_OnLostFocus(object sender, RoutedEventArgs e)
		{
			ProviderFactory.Instance.ConfigurationProvider.Save();

		}
	}
}
